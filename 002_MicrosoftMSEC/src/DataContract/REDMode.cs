namespace Microsoft.MSEC.DataContract
{
    /// <summary>
    /// Defines the mode of operation for the RED
    /// </summary>
    public enum REDMode
    {
        /// <summary>Default is reading a red.</summary>
        Read,

        /// <summary>Writing a red, will adjust the serialization behavior for certain types as an override to user specified array top level attributes in settings.</summary>
        Write
    }
}
