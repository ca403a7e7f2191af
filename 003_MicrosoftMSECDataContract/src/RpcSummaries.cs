/*
 * Summarizes a run as a "summaries" element on FuzzingSummaries, holding a list of
 * ProcedureSummary entries and a list of UnfuzzableProcedure entries that each carry a reason. A
 * ProcedureSummary holds an iteration count and two lists of StatusCode entries, each pairing a
 * status code with a count. The constructor creates neither outer list, so both stay null until
 * assigned.
 */
namespace Microsoft.MSEC.DataContract
{
    using System.Collections.Generic;
    using Microsoft.MSEC.Serialization;

    [DataContract(Name = "summaries")]
    public class RpcSummaries : FuzzingSummaries
    {
        /// <summary>
        /// Unlike the CallStatus and RpcStatus lists, these two are not initialized, so readers
        /// must handle null even though Procedures is marked required.
        /// </summary>
        private List<ProcedureSummary> procedures;
        private List<UnfuzzableProcedure> unfuzzableProcedures;

        /// <summary>
        /// Default constructor
        /// </summary>
        public RpcSummaries() { }

        [DataMember(Name = "procedures", IsRequired = true)]
        public List<ProcedureSummary> Procedures
        {
            get { return procedures; }
            set { procedures = value; }
        }

        [DataMember(Name = "unfuzzableProcedures", IsRequired = false)]
        public List<UnfuzzableProcedure> UnfuzzableProcedures
        {
            get { return unfuzzableProcedures; }
            set { unfuzzableProcedures = value; }
        }

        /// <summary>
        /// An entry of UnfuzzableProcedures made of three required strings: name, uuid and reason.
        /// </summary>
        [DataContract(Name = "unfuzzableProcedure")]
        public class UnfuzzableProcedure : IExtensibleDataObject
        {
            private ExtensionDataObject extensionDataObjectValue;

            public ExtensionDataObject ExtensionData
            {
                get { return extensionDataObjectValue; }
                set { extensionDataObjectValue = value; }
            }

            private string name;

            [DataMember(Name = "name", IsRequired = true)]
            public string Name
            {
                get { return name; }
                set { name = value; }
            }

            private string uuid;

            /// <summary>
            /// Kept as a plain string; nothing here parses or checks its format.
            /// </summary>
            [DataMember(Name = "uuid", IsRequired = true)]
            public string Uuid
            {
                get { return uuid; }
                set { uuid = value; }
            }

            private string reason;

            [DataMember(Name = "reason", IsRequired = true)]
            public string Reason
            {
                get { return reason; }
                set { reason = value; }
            }
        }


        [DataContract(Name = "procedure")]
        public class ProcedureSummary : IExtensibleDataObject
        {
            private ExtensionDataObject extensionDataObjectValue;

            public ExtensionDataObject ExtensionData
            {
                get { return extensionDataObjectValue; }
                set { extensionDataObjectValue = value; }
            }

            /// <summary>
            /// Unsigned, so 0 is the lowest value. Nothing ties it to the sum of the StatusCode
            /// counts.
            /// </summary>
            private uint iterations;

            [DataMember(Name = "iterations", IsRequired = true)]
            public uint Iterations
            {
                get { return iterations; }
                set { iterations = value; }
            }

            private string name;

            [DataMember(Name = "name", IsRequired = true)]
            public string Name
            {
                get { return name; }
                set { name = value; }
            }

            private string uuid;

            [DataMember(Name = "uuid", IsRequired = true)]
            public string Uuid
            {
                get { return uuid; }
                set { uuid = value; }
            }

            /// <summary>
            /// Starts empty so callers can add codes directly; the setter can still replace it with
            /// null.
            /// </summary>
            private List<StatusCode> callStatus = new List<StatusCode>();

            [DataMember(Name = "callStatus", IsRequired = true)]
            public List<StatusCode> CallStatus
            {
                get { return callStatus; }
                set { callStatus = value; }
            }

            private List<StatusCode> rpcStatus = new List<StatusCode>();

            [DataMember(Name = "rpcStatus", IsRequired = true)]
            public List<StatusCode> RpcStatus
            {
                get { return rpcStatus; }
                set { rpcStatus = value; }
            }

            /// <summary>
            /// Pairs one status code with a count, e.g. Code = 5 with Count = 12. Nothing merges
            /// duplicates, so two entries with the same Code stay separate. Unlike its sibling
            /// types, it does not implement IExtensibleDataObject.
            /// </summary>
            [DataContract(Name = "statusCode")]
            public class StatusCode
            {
                private int code;

                [DataMember(Name = "code", IsRequired = true)]
                public int Code
                {
                    get { return code; }
                    set { code = value; }
                }

                private uint count;

                [DataMember(Name = "count", IsRequired = true)]
                public uint Count
                {
                    get { return count; }
                    set { count = value; }
                }
            }
        }
    }
}
