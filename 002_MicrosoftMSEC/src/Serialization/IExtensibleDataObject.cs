namespace Microsoft.MSEC.Serialization
{
    /// <summary>
    /// Required interface for objects supporting extensibility.
    /// </summary>
    public interface IExtensibleDataObject
    {
        /// <summary>
        /// This is not a property you interact with directly. The reader will store unknown
        /// elements that it finds in your document. This is mainly to support Red version rollback. 
        /// Items that are added to a red and then saved in a previous version of the assembly will have 
        /// the user added types overflown into this object.
        /// </summary>
        ExtensionDataObject ExtensionData { get; set; }
    }
}
