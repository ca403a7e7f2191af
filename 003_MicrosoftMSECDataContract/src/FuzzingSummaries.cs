namespace Microsoft.MSEC.DataContract
{
    using Microsoft.MSEC.Serialization;

    /// <summary>
    /// Base of the summaries of a fuzzing run; a RED holds one as its summaries, so the derived
    /// type is read back from the item type it records.
    /// </summary>
    [DataContract(Name = "summaries")]
    public abstract class FuzzingSummaries : Summaries
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        protected FuzzingSummaries() { }
    }
}
