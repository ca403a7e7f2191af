/*
 * Describes a file run as a "summaries" element on top of FuzzingSummaries: the templates, two
 * required flags and an optional log file name.
 */
namespace Microsoft.MSEC.DataContract
{
    using System.Collections.Generic;
    using Microsoft.MSEC.Serialization;

    [DataContract(Name = "summaries")]
    public class FileFuzzingSummaries : FuzzingSummaries
    {
        private bool generation;
        private bool runapp;

        // List of TemplateFiles to be fuzzed
        private List<TemplateFile> templates = new List<TemplateFile>();

        /// <summary>
        /// Default constructor.
        /// </summary>
        public FileFuzzingSummaries() { }

        /// <summary>
        /// Starts as an empty list, so a new object has no templates rather than null; the setter
        /// can still replace it with null.
        /// </summary>
        [DataMember(Name = "templates", IsRequired = true)]
        public List<TemplateFile> Templates
        {
            get { return templates; }
            set { templates = value; }
        }

        /// <summary>
        /// Both flags read false until set, and both are marked required along with Templates.
        /// </summary>
        [DataMember(Name = "generation", IsRequired = true)]
        public bool Generation
        {
            get { return generation; }
            set { generation = value; }
        }

        [DataMember(Name = "runapp", IsRequired = true)]
        public bool RunApp
        {
            get { return runapp; }
            set { runapp = value; }
        }

        [DataMember(Name = "logFilename", IsRequired = false)]
        public string LogFilename
        {
            get;
            set;
        }
    }
}
