namespace Microsoft.MSEC.DataContract
{
    using Microsoft.MSEC.Serialization;

    /// <summary>
    /// The debug event that a fuzzing iteration raised; its elements are kept in ExtensionData and
    /// written back out.
    /// </summary>
    [DataContract(Name = "debugEventInfo")]
    public class DebugEventInfo : IExtensibleDataObject
    {
        private ExtensionDataObject extensionDataObjectValue;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DebugEventInfo() { }

        public ExtensionDataObject ExtensionData
        {
            get { return extensionDataObjectValue; }
            set { extensionDataObjectValue = value; }
        }
    }
}
