/*
 * Holds an iteration number as a "detail" element and implements IExtensibleDataObject through
 * ExtensionData.
 */
namespace Microsoft.MSEC.DataContract
{
    using Microsoft.MSEC.Serialization;

    [DataContract(Name = "detail")]
    public class RpcCheckDetail : IExtensibleDataObject
    {
        /// <summary>
        /// Unsigned, unlike the int iteration in FileFuzzingCheckDetail and SoapScumCheckDetail, so
        /// it cannot hold a negative value.
        /// </summary>
        private uint iteration;
        private ExtensionDataObject extensionDataObjectValue;

        /// <summary>
        /// Default constructor
        /// </summary>
        public RpcCheckDetail() { }

        public ExtensionDataObject ExtensionData
        {
            get { return extensionDataObjectValue; }
            set { extensionDataObjectValue = value; }
        }

        [DataMember(Name = "iteration", IsRequired = true)]
        public uint Iteration
        {
            get { return iteration; }
            set { iteration = value; }
        }
    }
}
