/*
 * Carries the result of one check as an "item" element built on Check, adding a debug event record
 * and a FileFuzzingCheckDetail, both null until set.
 */
namespace Microsoft.MSEC.DataContract
{
    using Microsoft.MSEC.Serialization;

    [DataContract(Name = "item")]
    public class FileFuzzingCheck : Check
    {
        private DebugEventInfo debugEventInfo;
        private FileFuzzingCheckDetail detail;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public FileFuzzingCheck() { }

        /// <summary>
        /// Both members are marked required, whereas RpcCheck and SoapScumCheck mark the same two
        /// elements optional.
        /// </summary>
        [DataMember(Name = "debugEventInfo", IsRequired = true)]
        public DebugEventInfo DebugEventInfo
        {
            get { return debugEventInfo; }
            set { debugEventInfo = value; }
        }

        [DataMember(Name = "detail", IsRequired = true)]
        public FileFuzzingCheckDetail Detail
        {
            get { return detail; }
            set { detail = value; }
        }

    }
}
