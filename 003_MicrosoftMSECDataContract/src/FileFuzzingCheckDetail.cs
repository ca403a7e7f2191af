/*
 * Holds the per-iteration detail of a file check: the iteration number, an optional seed, the
 * template and repro files, and an optional breakpoint category. The template and repro files each
 * exist in a single-string form and a list form. The single-string getters read through to the
 * lists whenever those lists hold entries.
 */
namespace Microsoft.MSEC.DataContract
{
    using System.Collections.Generic;
    using Microsoft.MSEC.Serialization;

    /// <summary>
    /// Details specific for FileFuzzing checks
    /// </summary>
    [DataContract(Name = "detail")]
    public class FileFuzzingCheckDetail : IExtensibleDataObject
    {
        private int iteration;
        private List<string> templateFiles;
        private List<string> reproFiles;
        /// <summary>
        /// Set only through the TemplateFile setter; the TemplateFile getter returns it only when
        /// templateFiles is null or empty.
        /// </summary>
        private string templateFile; // WARNING: Serialization left for legacy only, use templateFiles instead
        private string reproFile; // WARNING: Serialization left for legacy only, use reproFiles instead
        /// <summary>
        /// Nullable, so an absent category stays null instead of taking a default value.
        /// </summary>
        private BreakpointCategory? breakpointCategory;
        private ExtensionDataObject extensionDataObjectValue;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public FileFuzzingCheckDetail() { }

        public ExtensionDataObject ExtensionData
        {
            get { return this.extensionDataObjectValue; }
            set { this.extensionDataObjectValue = value; }
        }

        [DataMember(Name = "iteration", IsRequired = true)]
        public int Iteration
        {
            get { return iteration; }
            set { iteration = value; }
        }

        [DataMember(Name = "seed", IsRequired = false)]
        public int Seed { get; set;  }

        [DataMember(Name="templateFile", IsRequired=false)]
        public string TemplateFile 
        {
            // Prefers the first entry of templateFiles. With TemplateFiles = ["a.doc", "b.doc"]
            // and the setter given "c.doc", this returns "a.doc"; with TemplateFiles null or empty
            // it returns "c.doc". A value set here is therefore hidden whenever the list has
            // entries.
            get
            {
                if (this.templateFiles != null && this.templateFiles.Count > 0)
                {
                    return this.templateFiles[0];
                }
                return this.templateFile;
            }
            set { this.templateFile = value; }
        }

        [DataMember(Name="reproFile", IsRequired=false)]
        public string ReproFile
        {
            // Same rule as TemplateFile: the first reproFiles entry wins, and the reproFile field
            // is returned only when the list is null or empty.
            get
            {
                if (this.reproFiles != null && this.reproFiles.Count > 0)
                {
                    return this.reproFiles[0];
                }
                return this.reproFile;
            }
            set { this.reproFile = value; }
        }

        [DataMember(Name = "templateFiles", IsRequired = false)]
        public List<string> TemplateFiles
        {
            get { return this.templateFiles; }
            set { this.templateFiles = value; }
        }

        [DataMember(Name = "reproFiles", IsRequired = false)]
        public List<string> ReproFiles
        {
            get { return this.reproFiles; }
            set { this.reproFiles = value; }
        }

        [DataMember(Name = "breakpointCategory", IsRequired = false)]
        public BreakpointCategory? BreakpointCategory
        {
            get { return breakpointCategory; }
            set { breakpointCategory = value;  }
        }
    }
}
