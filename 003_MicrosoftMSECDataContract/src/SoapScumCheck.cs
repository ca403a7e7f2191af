/*
 * Extends Check with an optional SoapScumCheckDetail and optional debug event info, both null
 * until set.
 */
namespace Microsoft.MSEC.DataContract
{
    using Microsoft.MSEC.Serialization;

    [DataContract(Name = "item")]
    public class SoapScumCheck : Check
    {
        private SoapScumCheckDetail detail;
        private DebugEventInfo debugEventInfo;

        /// <summary>
        /// Default constructor
        /// </summary>
        public SoapScumCheck() { }

        /// <summary>
        /// Optional here, while FileFuzzingCheck marks the same debugEventInfo and detail elements
        /// required.
        /// </summary>
        [DataMember(Name = "debugEventInfo", IsRequired = false)]
        public DebugEventInfo DebugEventInfo
        {
            get { return debugEventInfo; }
            set { debugEventInfo = value; }
        }

        [DataMember(Name = "detail", IsRequired = false)]
        public SoapScumCheckDetail Detail
        {
            get { return detail; }
            set { detail = value; }
        }
    }
}
