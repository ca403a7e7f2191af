/*
 * Extends RED with two version strings and an analysis date, serialized under the "RED" element
 * name. All three members are marked required.
 */
namespace Microsoft.MSEC.DataContract
{
    using System;
    using Microsoft.MSEC.Serialization;

    /// <summary>
    /// RED ( Retrieve Enumeration Data ) report.
    /// </summary>
    [DataContract(Name = "RED")]
    public class REDReport : RED
    {
        private string sdlVersion;
        private string analyzerVersion;
        /// <summary>
        /// A value type, so an unset date holds default(DateTime) rather than null, and nothing
        /// here tells an unset date from a set one.
        /// </summary>
        private System.DateTime analyzeDate;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public REDReport() { }

        [DataMember(Name = "sdlVersion", IsRequired = true)]
        public string SDLVersion
        {
            get { return this.sdlVersion; }
            set { this.sdlVersion = value; }
        }

        [DataMember(Name = "analyzerVersion", IsRequired = true)]
        public string AnalyzerVersion
        {
            get { return this.analyzerVersion;  }
            set { this.analyzerVersion = value;  }
        }

        [DataMember(Name = "analyzeDate", IsRequired = true)]
        public DateTime AnalyzeDate
        {
            get { return analyzeDate; }
            set { analyzeDate = value;  }
        }

    }
}
