using System.Collections.Generic;

namespace Microsoft.MSEC.DataContract
{
	/// <summary>
	/// Control contract for the analyzer. The collector should fill IIS and SQL locations
	/// the Analyzer will do the rest.
	/// </summary>
   [Microsoft.MSEC.Serialization.DataContract(Name = "settings")]
   public class XRaySettings : Microsoft.MSEC.DataContract.RunSettings
   {
      /// <summary>
      /// Create a XRay settings object with the boring defaults
      /// </summary>
      public XRaySettings()
         : base()
      {
         // The collections are created here because their setters are private. Without this,
         // callers adding entries after construction would hit a null list.
         ToolName = "ASA";
         CollectorExcludedDirectories = new List<string>();
         // An empty string means no scenario was given. The private attack surface is then kept in
         // the analysis.
         AnalysisScenario = string.Empty;
         // A run counts toward compliance only when something sets this to true explicitly.
         IsValidComplianceRun = false;
         ServerRoles = new List<string>();
         OptionalFeatures = new List<string>();
      }

      /// <summary>
      /// Directories to exclude when collecting filesystem information
      /// </summary>
      [Microsoft.MSEC.Serialization.DataMember(Name = "excludedDirectories", IsRequired = true)]
      public IList<string> CollectorExcludedDirectories { get; private set; }


      /// <summary>
      /// In case we have a valid analysis scenario, the private attack surface can be discarded from the analysis.
      /// </summary>
      [Microsoft.MSEC.Serialization.DataMember(IsRequired = false, Name = "scenario")]
      public string AnalysisScenario { get; set; }


      /// <summary>
      /// Flag to denote that the data for this run can be used to meet the compliance requirements. 
      /// If it is false it cannot be used for compliance.
      /// </summary>
      [Microsoft.MSEC.Serialization.DataMember(IsRequired = true, Name = "isValidComplianceRun")]
      public bool IsValidComplianceRun { get; set; }

      /// <summary>
      /// Holds the version info of Xray as a string to be used in the analyzer phase
      /// </summary>
      [Microsoft.MSEC.Serialization.DataMember(IsRequired = true, Name = "analyzerVersion")]
      public string AnalyzerVersion { get; set; }

      /// <summary>
      /// Holds the list of server roles as strings to be used in the analyzer phase
      /// </summary>
      [Microsoft.MSEC.Serialization.DataMember(IsRequired = true, Name = "serverRoles")]
      public IList<string> ServerRoles { get; private set; }

      /// <summary>
      /// Holds the list of the optional features as strings to be used in the analyzer phase
      /// </summary>
      [Microsoft.MSEC.Serialization.DataMember(IsRequired = true, Name = "optionalFeatures")]
      public IList<string> OptionalFeatures { get; private set; }

   }
}
