/*
 * Extends Check with an optional debug event record and an optional RpcCheckDetail, both null
 * until set.
 */
namespace Microsoft.MSEC.DataContract
{
    using Microsoft.MSEC.Serialization;

    [DataContract(Name = "item")]
    public class RpcCheck : Check
    {
        private DebugEventInfo debugEventInfo;
        private RpcCheckDetail detail;

        /// <summary>
        /// Default constructor
        /// </summary>
        public RpcCheck() { }

        [DataMember(Name = "debugEventInfo", IsRequired = false)]
        public DebugEventInfo DebugEventInfo
        {
            get { return debugEventInfo; }
            set { debugEventInfo = value; }
        }

        /// <summary>
        /// The property is named RpcCheckDetail but maps to the "detail" element, the same element
        /// name that FileFuzzingCheck and SoapScumCheck use for their Detail.
        /// </summary>
        [DataMember(Name = "detail", IsRequired = false)]
        public RpcCheckDetail RpcCheckDetail
        {
            get { return detail; }
            set { detail = value; }
        }
    }
}
