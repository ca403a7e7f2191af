namespace Microsoft.MSEC.DataContract
{
    using Microsoft.MSEC.Serialization;

    /// <summary>
    /// One template file of a file fuzzing run; its elements are kept in ExtensionData and written
    /// back out.
    /// </summary>
    [DataContract(Name = "templateFile")]
    public class TemplateFile : IExtensibleDataObject
    {
        private ExtensionDataObject extensionDataObjectValue;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public TemplateFile() { }

        public ExtensionDataObject ExtensionData
        {
            get { return extensionDataObjectValue; }
            set { extensionDataObjectValue = value; }
        }
    }
}
