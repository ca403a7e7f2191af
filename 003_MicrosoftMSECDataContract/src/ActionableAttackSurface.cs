namespace Microsoft.MSEC.DataContract
{
    using System;
    using Microsoft.MSEC.Serialization;

    /// <summary>
    /// An AttackSurface that may be actionable and require further manual inspection
    /// </summary>
    [DataContract(Name = "item")]
    public abstract class ActionableAttackSurface : AttackSurface
    {
        /// <summary>
        /// user friendly healthcheck check title
        /// </summary>
        [DataMember(Name = "title", IsRequired = false)]
        public string Title
        {
            // Severity and Action are the only required members; the other text fields may be
            // null.
            get;
            set;
        }

        /// <summary>
        /// OE help link
        /// </summary>
        [DataMember(Name = "help", IsRequired = false)]
        public string HelpLink
        {
            get;
            set;
        }

        /// <summary>
        /// 0 or above
        /// </summary>
        [DataMember(Name = "severity", IsRequired = true)]
        public int Severity
        {
            // 0 or above by convention only; the setter does not enforce it.
            get;
            set;
        }

        /// <summary>
        /// suggested corrective action to take
        /// </summary>
        [DataMember(Name = "action", IsRequired = true)]
        public string Action
        {
            get;
            set;
        }

        [DataMember(Name = "description", IsRequired = false)]
        public string Description
        {
            get;
            set;
        }

        [DataMember(Name = "details", IsRequired = false)]
        public string Details
        {
            get;
            set;
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        protected ActionableAttackSurface()
        {
        }
    }
}
