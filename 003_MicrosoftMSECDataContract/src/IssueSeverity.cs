namespace Microsoft.MSEC.DataContract
{
    /// <summary>
    /// Severity values for the int Severity of report items; a lower value is more severe.
    /// </summary>
    public static class IssueSeverity
    {
        public const int Required = 1;
        public const int Recommended = 2;
    }
}
