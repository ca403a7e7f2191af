/*
 * Represents an issue as a Check "item" holding severity, title, action, description and detail
 * text, plus the Check it came from. Every member is marked required.
 */
namespace Microsoft.MSEC.DataContract
{
    using System;
    using Microsoft.MSEC.Serialization;

    [DataContract(Name = "item")]
    public class Issue : Check
    {
        /// <summary>
        /// A plain int; nothing here checks its range.
        /// </summary>
        private int severity;
        private string title;
        private string action;
        private string description;
        private string detail;
        private Check source;

        public Issue() { }

        [DataMember(Name = "severity", IsRequired = true)]
        public int Severity
        {
            get { return severity; }
            set { severity = value;  }
        }

        [DataMember(Name = "title", IsRequired = true)]
        public string Title
        {
            get { return title; }
            set { title = value;  }
        }

        [DataMember(Name = "action", IsRequired = true)]
        public string Action
        {
            get { return action; }
            set { action = value;  }
        }

        [DataMember(Name = "description", IsRequired = true)]
        public string Description
        {
            get { return description; }
            set { description = value;  }
        }

        [DataMember(Name = "detail", IsRequired = true)]
        public string Detail
        {
            get { return detail; }
            set { detail = value; }
        }

        /// <summary>
        /// Typed as the base Check, so any Check subclass, including another Issue, can be stored
        /// as the source. It is null until set.
        /// </summary>
        [DataMember(Name = "source", IsRequired = true)]
        public Check Source
        {
            get { return source; }
            set { source = value;  }
        }
    }
}
