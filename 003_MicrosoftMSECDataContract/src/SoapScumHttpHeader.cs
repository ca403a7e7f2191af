/*
 * One HTTP header as a name and value pair, both required strings, with only the default
 * constructor.
 */
namespace Microsoft.MSEC.DataContract
{
    using Microsoft.MSEC.Serialization;

    [DataContract(Name = "httpheader")]
    public class SoapScumHttpHeader : IExtensibleDataObject
    {
        private string name;

        /// <summary>
        /// Nothing here normalizes case or rejects duplicates; two headers with the same name are
        /// two separate entries in SoapScumHttpMessage.Headers.
        /// </summary>
        [DataMember(Name = "name", IsRequired = true)]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private string val;

        [DataMember(Name = "value", IsRequired = true)]
        public string Value
        {
            get { return val; }
            set { val = value; }
        }

        private ExtensionDataObject extensionDataObjectValue;

        public ExtensionDataObject ExtensionData
        {
            get { return extensionDataObjectValue; }
            set { extensionDataObjectValue = value; }
        }
    }
}
