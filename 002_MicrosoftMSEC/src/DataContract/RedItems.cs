/*
 * Defines the object model of a RED file: a root RED holding run settings, summaries, an optional
 * suppression-rules table and a flat list of Item objects. Each Item records its own type name and
 * creation time in its constructor. A reader can tell the subclasses apart by that name, because
 * every entry of RED.Items is written under the same item element. RunSettings captures machine
 * and OS details only while the static RED.Mode is Write. RED's field initializers build a
 * RunSettings, so Mode must be set before a RED is constructed. NormalizeKey rewrites Check keys
 * so that machine-specific paths become environment-variable placeholders.
 */
using System;
using System.Collections.Generic;
using Microsoft.MSEC.Serialization;
using System.Diagnostics.CodeAnalysis;
using System.Collections;
using System.Globalization;
using System.IO;

namespace Microsoft.MSEC.DataContract
{
    [DataContract(Name = "item")]
    public class Item : IExtensibleDataObject
    {
        private string type;
        private DateTime logTime;
        private ExtensionDataObject extensionDataObjectValue;

        public Item() {
            Type t = this.GetType();
            // Classes in RED's own namespace store their short name, so a Check gets "Check"; a
            // subclass declared in any other namespace stores its full namespace-qualified name.
            if (t.Namespace == typeof(RED).Namespace) {
                Type = this.GetType().Name;
            } else {
                Type = this.GetType().FullName;
            }
            // Local clock time at construction; the public setter can overwrite it.
            logTime = DateTime.Now;
            this.NullifyItemSuppressionReasons();
        }

        /// <summary>
        /// Has no DataMember attribute. The serializer recognises it by its property type and
        /// writes each dictionary entry as an extra element holding the value as CDATA.
        /// </summary>
        public ExtensionDataObject ExtensionData {
            get
            {
                return this.extensionDataObjectValue;
            }

            set
            {
                this.extensionDataObjectValue = value;
            }
        }
        
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", Justification = "Unable to update for backward compatibility reasons.", Scope = "type", Target = "Item.Type")]
        [DataMember(Name = "type", IsRequired = true)]
        public string Type {
            get { return type; }
            set { type = value; }
        }

        [DataMember(Name = "logTime", IsRequired = true)]
        public DateTime LogTime {
            get { return logTime; }
            set { logTime = value; }
        }

        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Public setter is required for ZenLib deserialization.")]
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "List is required for ZenLib deserialization.")]
        [DataMember(Name = "suppressedBy", IsRequired = false)]
        public List<string> ItemSuppressionReasons { get; protected set; } // protected so that XSD generator sees setter.
        // NOTE: may be null!

        /// <summary>
        /// Remove all entries from the ItemSuppressionReasons collection.
        /// </summary>
        /// <remarks>
        /// This will make the property return null and we won't serialize it to XML.
        /// </remarks>
        public void NullifyItemSuppressionReasons() {
            this.ItemSuppressionReasons = null;
        }

        /// <summary>
        /// Remove all entries from the ItemSuppressionReasons collection.
        /// </summary>
        /// <remarks>
        /// This will make the property return an empty list and we will serialize
        /// it to XML as an empty suppressedBy element.
        /// </remarks>
        public void BeginNewItemSuppressionReasons() {
            // Replaces any existing list, so reasons added earlier are dropped.
            this.ItemSuppressionReasons = new List<string>();
        }
    }

    /// <summary>
    /// Contains test results
    /// </summary>
    [DataContract(Name = "item")]
    public class Check : Item
    {
        private string issueClass;
        private string issueType;
        /// <summary>
        /// A new Check carries "FAIL" until a caller sets Result. Because the value starts
        /// non-null, the optional result element is written unless it is cleared.
        /// </summary>
        private string result = "FAIL";
        private string key;
        /// <summary>
        /// Starts at 1, and as a plain int it is always written.
        /// </summary>
        private int instance = 1;
        /// <summary>
        /// Nullable, so no bugID element is written while it is null.
        /// </summary>
        private int? bugID;
        private Target targetToAttackSurface;
        /// <summary>
        /// Nested checks. Each is written under the element name item, taken from Check's own
        /// contract name.
        /// </summary>
        private List<Check> dependents;
        private string recommendBugTitle;
        private string reproStep;
        private string note;
        private string toolResult;

        public Check() { }

        [DataMember(Name = "issueClass", IsRequired = true)]
        public string IssueClass
        {
            get { return issueClass; }
            set { issueClass = value; }
        }

        [DataMember(Name = "issueType", IsRequired = true)]
        public string IssueType
        {
            get { return issueType; }
            set { issueType = value; }
        }
        [DataMember(Name = "key", IsRequired = true)]
        public string Key
        {
            get { return key; }
            set { key = value; }
        }

        [DataMember(Name = "testTarget", IsRequired = false)]
        public Target TargetToAttackSurface
        {
            get { return targetToAttackSurface; }
            set { targetToAttackSurface = value; }
        }

        [DataMember(Name = "dependents", IsRequired = false)]
        public List<Check> Dependents
        {
            get { return dependents; }
            set { dependents = value; }
        }

        [DataMember(Name = "result", IsRequired = false)]
        public string Result
        {
            get { return result; }
            set { result = value; }
        }

        [DataMember(Name = "toolResult", IsRequired = false)]
        public string ToolResult
        {
            get { return toolResult; }
            set { toolResult = value; }
        }

        [DataMember(Name = "bugID", IsRequired = false)]
        public int? BugID
        {
            get { return bugID; }
            set { bugID = value; }
        }

        [DataMember(Name = "recommendBugTitle", IsRequired = false)]
        public string RecommendBugTitle
        {
            get { return recommendBugTitle; }
            set { recommendBugTitle = value; }
        }

        [DataMember(Name = "reproStep", IsRequired = false)]
        public string ReproStep
        {
            get { return reproStep; }
            set { reproStep = value; }
        }

        [DataMember(Name = "note", IsRequired = false)]
        public string Note
        {
            get { return note; }
            set { note = value; }
        }

        [DataMember(Name = "instance", IsRequired = false)]
        public int Instance { get { return instance; } set { instance = value; } }

        /// <summary>
        /// A Check's identity is issueClass, issueType and key only. Two checks that differ just in
        /// Result, Instance, target or notes compare equal, and a subclass instance can equal a
        /// plain Check.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            Check c = obj as Check;
            if (c == null)
            {
                return false;
            }
            return this.issueClass == c.issueClass && this.issueType == c.issueType && this.key == c.key;
        }

        /// <summary>
        /// XORs the hash codes of the same three fields Equals compares, counting null as 0, so
        /// equal checks get equal hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            int hash1 = this.issueClass == null ? 0 : this.issueClass.GetHashCode();
            int hash2 = this.issueType == null ? 0 : this.issueType.GetHashCode();
            int hash3 = this.key == null ? 0 : this.key.GetHashCode();
            return hash1 ^ hash2 ^ hash3;
        }
    }


    /// <summary>
    /// Contains attack surface data
    /// </summary>
    [DataContract(Name = "item")]
    public class AttackSurface : Item
    {
        string category;
        private string key;
        string description;

        public AttackSurface() { }

        [DataMember(Name = "key", IsRequired = true)]
        public string Key
        {
            get { return this.key; }
            set { this.key = value; }
        }

        [DataMember(Name = "category", IsRequired = true)]
        public string Category
        {
            get { return category; }
            set { category = value; }
        }

        /// <summary>
        /// Compares category against each enum member name with ordinal, case-sensitive equality. A
        /// null value, or a string that does not exactly match a name (for example, one differing
        /// only in case), returns Unknown instead of throwing as Enum.Parse alone would.
        /// </summary>
        public AttackSurfaceCategory GetCategoryEnum()
        {
            String[] names = Enum.GetNames(typeof(AttackSurfaceCategory));

            foreach (string name in names)
            {
                if (name == category)
                {
                    return (AttackSurfaceCategory)(Enum.Parse(typeof(AttackSurfaceCategory), name));
                }
            }
            return AttackSurfaceCategory.Unknown;
        }

        public void SetCategoryEnum(AttackSurfaceCategory category) {
            // Stores the member name, which GetCategoryEnum matches again on the way back.
            this.category = category.ToString();
        }

        [DataMember(Name = "description", IsRequired = false)]
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }

            AttackSurface asObj = obj as AttackSurface;
            if (asObj == null) {
                return false;
            }

            // Only category and key decide equality; description and the inherited Item fields are
            // ignored.
            return this.category == asObj.category && this.key == asObj.key;
        }

        public override int GetHashCode() {
            int hashCategory = this.category == null ? 0 : this.category.GetHashCode();
            int hashKey = this.key == null ? 0 : this.key.GetHashCode();
            return hashCategory ^ hashKey;
        }
    }

    /// <summary>
    /// Contains log data
    /// </summary>
    [Microsoft.MSEC.Serialization.DataContract(Name = "item")]
    public class Log : Item
    {
        /// <summary>
        /// Adds no members, so a plain Log writes only the inherited Item fields.
        /// </summary>
        public Log() { }
    }

    /// <summary>
    /// Simple Log item contains message text
    /// </summary>
    [Microsoft.MSEC.Serialization.DataContract(Name = "item")]
    public class GenericLog : Log
    {
        string message;

        public GenericLog() { }

        /// <summary>
        /// Required, so serializing a GenericLog whose Message is still null throws.
        /// </summary>
        [DataMember(Name = "message", IsRequired = true)]
        public string Message
        {
            get { return message; }
            set { message = value; }
        }
    }

    /// <summary>
    /// When it stands alone or appears in a List of Target, it is written under the element name
    /// target. As a Check's TargetToAttackSurface it is written as testTarget, because the property
    /// name overrides the contract name.
    /// </summary>
    [DataContract(Name = "target")]
    public class Target : Item
    {
        private string category;
        private string key;
        private string note;
        private List<Target> otherTargets;

        public Target() { }

        [DataMember(Name = "category", IsRequired = true)]
        public string Category
        {
            get { return category; }
            set { category = value; }
        }

        /// <summary>
        /// Same lookup as AttackSurface.GetCategoryEnum: an exact ordinal name match gives that
        /// member; anything else, including null, gives Unknown.
        /// </summary>
        public AttackSurfaceCategory GetCategory() {
            String[] names = Enum.GetNames(typeof(AttackSurfaceCategory));

            foreach (string name in names) {
                if (name == category) {
                    return (AttackSurfaceCategory)(Enum.Parse(typeof(AttackSurfaceCategory), name));
                }
            }
            return AttackSurfaceCategory.Unknown;
        }

        public void SetCategory(AttackSurfaceCategory category) {
            this.category = category.ToString();
        }


        [DataMember(Name = "key", IsRequired = true)]
        public string Key
        {
            get { return key; }
            set { key = value; }
        }

        [DataMember(Name = "note", IsRequired = false)]
        public string Note
        {
            get { return note; }
            set { note = value; }
        }

        /// <summary>
        /// Other targets that were found in this map.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Required for backward compatibility.", Scope = "member", Target = "Target.OtherTargets")]
        [DataMember(Name = "otherTargets", IsRequired = false)]
        public List<Target> OtherTargets {
            get { return otherTargets; }
            set { otherTargets = value; }
        }

        public override string ToString()
        {
            string sep = "";
            // The separator appears only when both parts are present: Category "File" with Key
            // "a.txt" gives "File: a.txt". A null Category with Key "a.txt" gives just "a.txt",
            // because null concatenates as empty.
            if (!string.IsNullOrEmpty(Category) && !string.IsNullOrEmpty(Key))
            {
                sep = ": ";
            }
            return Category + sep + Key;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            Target c = obj as Target;
            if (c == null)
            {
                return false;
            }
            // Compares category and key only, matching the fields hashed below.
            return this.category == c.category && this.key == c.key;
        }

        public override int GetHashCode()
        {
            int hash1 = this.category == null ? 0 : this.category.GetHashCode();
            int hash2 = this.key == null ? 0 : this.key.GetHashCode();
            return hash1 ^ hash2;
        }
    }

    /// <summary>
    /// Contains summary statistics for a run
    /// </summary>
    [Microsoft.MSEC.Serialization.DataContract(Name = "summaries")]
    public class Summaries : Item
    {
        /// <summary>
        /// Both values are read from the clock when the object is built, so they stay
        /// near-identical until a caller assigns them.
        /// </summary>
        private DateTime startTime = DateTime.Now;
        private DateTime endTime = DateTime.Now;
       
        public Summaries() { }

        [DataMember(Name = "startTime", IsRequired = true)]
        public DateTime StartTime {
            get { return startTime; }
            set { startTime = value; }
        }

        [DataMember(Name = "endTime", IsRequired = true)]
        public DateTime EndTime
        {
            get { return endTime; }
            set { endTime = value; }
        }
    }

    /// <summary>
    /// Root of a RED file.
    /// </summary>
    [DataContract(Name = "RED")]
    public class RED : IExtensibleDataObject {
        /// <summary>
        /// A static field behind the instance Version property. Assigning Version on any RED
        /// changes the value that every RED, existing or new, reports and writes.
        /// </summary>
        public static string version = "1.1.0.0000";

        /// <summary>
        /// Switch the REDMode here.
        /// </summary>
        /// <remarks>
        /// REDMode.Write is the default.
        /// </remarks>
        public static REDMode Mode = REDMode.Write;

        private ExtensionDataObject extensionDataObjectValue;
        /// <summary>
        /// These defaults are non-null, so the required settings, items and summaries members can
        /// be written from a freshly built RED.
        /// </summary>
        private RunSettings runSettings = new RunSettings();
        private Summaries summaries = new Summaries();
        private List<Item> items = new List<Item>();

        public RED() {
            this.SuppressionRulesTable = null;  // No table is not the same as an empty table.
        }

        public ExtensionDataObject ExtensionData
        {
            get
            {
                return this.extensionDataObjectValue;
            }

            set
            {
                this.extensionDataObjectValue = value;
            }
        }
        
        [DataMember(Name = "version", IsRequired = true)]
        public string Version {
            get { return version; }
            set { version = value; }
        }

        [DataMember(Name = "settings", IsRequired = true)]
        public virtual RunSettings RunSettings {
            get { return runSettings; }
            set { runSettings = value; }
        }

        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Required for backward compatibility.", Scope = "member", Target = "RED.Items")]
        [DataMember(Name = "items", IsRequired = true)]
        public virtual List<Item> Items {
            get { return items; }
            set { items = value; }
        }

        [DataMember(Name = "summaries", IsRequired = true)]
        public virtual Summaries Summaries {
            get { return summaries; }
            set { summaries = value; }
        }

        /// <summary>
        /// Optional, so the suppressionRules element is omitted while this is null.
        /// </summary>
        [DataMember(Name = "suppressionRules", IsRequired = false)]
	    public RedSuppressionRules SuppressionRulesTable { get; protected set; }

        /// <summary>
        /// Remove suppression rules table from RED if it was created by this tool.
        /// </summary>
        public void RemoveSuppressionRulesForTool(String toolName) {
            // Clears the table only when its ToolName equals toolName under ordinal comparison; a
            // table owned by another tool is kept.
            if (this.SuppressionRulesTable != null &&
                this.SuppressionRulesTable.ToolName == toolName) {
                    this.SuppressionRulesTable = null;
            }
        }

        /// <summary>
        /// Holds at most one table. Adding a second one throws even when it comes from the same
        /// tool, so a caller replacing its own table must call RemoveSuppressionRulesForTool first.
        /// </summary>
        public void AddSuppressionRulesTable(RedSuppressionRules suppressionRules) {
            if (suppressionRules == null) { throw new ArgumentNullException("suppressionRules"); }

            if (this.SuppressionRulesTable != null) {
                String errorTemplate = "Cannot add suppression rules table for tool '{0}' to Red file because the Red file already has suppression rules for tool '{1}'. Red file format only supports one suppression rules table at this time.";
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture, errorTemplate, suppressionRules.ToolName, this.SuppressionRulesTable.ToolName));
            }

            this.SuppressionRulesTable = suppressionRules;
        }

        /// <summary>
        /// Only Check keys are rewritten; AttackSurface and Target keys are left as they are. Each
        /// occurrence of a listed variable's value is replaced by "[Name]", using the dictionary's
        /// own spelling of the name.
        /// </summary>
        public void NormalizeKey(IDictionary environmentVariables)
        {
            List<string> normalizables = new List<string>();
            normalizables.Add("AllUsersProfile");
            normalizables.Add("ProgramFiles");
            normalizables.Add("ProgramFiles(x86)");
            normalizables.Add("PUBLIC");
            normalizables.Add("SystemRoot");
            normalizables.Add("TEMP");
            normalizables.Add("USERPROFILE");
            normalizables.Add("SystemDrive");

            if (environmentVariables == null) { throw new ArgumentNullException("environmentVariables"); }

            for (int i = 0; i < normalizables.Count; i++)
            {
                // Lowercased so that variable names from the dictionary match whatever their case.
                normalizables[i] = normalizables[i].ToLower(CultureInfo.InvariantCulture);
            }

            // Sort the paths so that the longest paths are first in the array.
            // This is important. For example, consider ProgramFiles and ProgramFiles(x86) on
            // a 64 bit machine. These are not independent directories, but rather ProgramFiles(x86)
            // is a subdirectory of ProgramFiles. So ProgramFiles(x86) needs to be checked first
            // to see if that value is contained in a given path. If it is contained, then the string
            // should be converted to ProgramFiles(x86). If instead ProgramFiles was converted first, then
            // we would have "C:\Program Files (x86)\..." being converted to
            // "C:\[ProgramFiles]\ (x86)\..." which is clearly wrong. Perhaps this is still wrong because
            // this is definitely a read x86 file. However, we are normalizing for portability, so we want
            // all paths normalized this way.
    
            ArrayList lengths = new ArrayList();
            // lengths and keys grow in step, so index i in both refers to the same variable.
            ArrayList keys = new ArrayList();
            foreach (DictionaryEntry de in environmentVariables)
            {
                // Names are matched case-insensitively, but the original key is stored. It is used
                // both to look the value up again and as the text of the placeholder.
                if (normalizables.Contains(de.Key.ToString().ToLower(CultureInfo.InvariantCulture)))
                {
                    lengths.Add(de.Value.ToString().Length);
                    keys.Add(de.Key.ToString());
                }
            }
            int[] valueLengths = (int[])lengths.ToArray(typeof(int));
            String[] variableNames = (String[])keys.ToArray(typeof(String));
            // Sorts the names by their value lengths, ascending, keeping each name paired with its
            // length.
            Array.Sort(valueLengths, variableNames);

            foreach (Item item in items)
            {
                Check check = item as Check;
                if (check != null)
                {
                    for (int i = variableNames.Length - 1; i >= 0; i--)
                    {
                        // We are replacing the strings case insesitively. Example:
                        // The data path might be c:\Windows
                        // The AllUsersProfile path might be C:\Windows\Profile
                        // We want the end result to be [SystemRoot]\Profile, but we need to handle case first.
                        check.Key = ReplaceString(check.Key, environmentVariables[variableNames[i]].ToString(), String.Format(CultureInfo.InvariantCulture, "[{0}]", variableNames[i]));
                    }
                }
            }
        }

        /// <summary>
        /// Replaces all instances of searchStr in the inputStr with the replaceStr, case insensitively
        /// </summary>
        /// <param name="inputStr">The source string</param>
        /// <param name="searchStr">The search string</param>
        /// <param name="replaceStr">The replacement string</param>
        /// <returns>The successfully replaced string</returns>
        private string ReplaceString(string inputStr, string searchStr, string replaceStr)
        {
            // Starts the search at the beginning of the string.
            return ReplaceString(inputStr, searchStr, replaceStr, 0);
        }

        /// <summary>
        /// Replaces all instances of searchStr in the inputStr with the replaceStr, case insensitively
        /// </summary>
        /// <param name="inputStr">The source string</param>
        /// <param name="searchStr">The search string</param>
        /// <param name="replaceStr">The replacement string</param>
        /// <param name="startIndex">The index to start the search from</param>
        /// <returns>The successfully replaced string</returns>
        private string ReplaceString(string inputStr, string searchStr, string replaceStr, int startIndex)
        {
            // Null or empty input is returned as is. An empty search string is rejected too, since
            // it would match at every position. A null Check key therefore stays null.
            if (inputStr == null || inputStr.Length == 0 || searchStr == null || searchStr.Length == 0)
            {
                return inputStr;
            }
            // Matches ignoring case under the invariant culture. After each replacement the search
            // resumes just past the inserted text. Replacing "c:\windows" in "C:\WINDOWS\a" with
            // "[SystemRoot]" gives "[SystemRoot]\a" and continues at index 12, so the placeholder
            // itself is never searched again. Each match adds one level of recursion.
            int index = inputStr.IndexOf(searchStr, startIndex, StringComparison.InvariantCultureIgnoreCase);
            if (index == -1)
            {
                return inputStr;
            }
            // To support language culture, replacement of casing in example:
            // say the input is i or I, then the output will be different in english and turkish.
            return ReplaceString(inputStr.Remove(index, searchStr.Length).Insert(index, replaceStr), searchStr, replaceStr, index + replaceStr.Length);
        }
    }

    [DataContract(Name = "settings")]
    public class RunSettings : Item {
        private string toolName;
        private string toolVersion;
        private string platformOSName;
        private string platformOSVersion;
        private string machineName;
        private BugDBInfo bugDBInfo;
        private string sdlVersion;
        private long fileID;
        private List<string> contractAssemblies;

        /// <summary>
        /// In any mode other than Write, these fields stay null or 0 until set through the
        /// properties. ToolVersion is required but never filled here, so a caller must set it in
        /// every mode before writing.
        /// </summary>
        public RunSettings() {
            if (RED.Mode == REDMode.Write) {
                machineName = System.Environment.MachineName;
                // The tick count at construction, written under the element name id.
                fileID = DateTime.Now.Ticks;
                platformOSVersion = System.Environment.OSVersion.Version.ToString();
                platformOSName = System.Environment.OSVersion.VersionString;
                // Filled from ZenLib's Reader with a top-directory-only search option.
                contractAssemblies = Microsoft.MSEC.ZenLib.Reader.GetContactAssemblies(SearchOption.TopDirectoryOnly);
            }
        }

        [DataMember(Name = "toolName", IsRequired = false)]
        public string ToolName {
            get { return toolName; }
            set { toolName = value; }
        }

        [DataMember(Name = "toolVersion", IsRequired = true)]
        public string ToolVersion {
            get { return toolVersion; }
            set { toolVersion = value; }
        }

        [DataMember(Name = "platformOSName", IsRequired = true)]
        public string PlatformOSName {
            get { return platformOSName; }
            set { platformOSName = value; }
        }

        [DataMember(Name = "platformOSVersion", IsRequired = true)]
        public string PlatformOSVersion {
            get { return platformOSVersion; }
            set { platformOSVersion = value; }
        }

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", Justification = "Unable to update for backward compatibility reasons.", Scope = "type", Target = "RunSettings.FileID")]
        [DataMember(Name = "id", IsRequired = true)]
        public long FileID {
            get { return fileID; }
            set { fileID = value; }
        }

        [DataMember(Name = "machineName", IsRequired = true)]
        public string MachineName {
            get { return machineName; }
            set { machineName = value; }
        }

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", Justification = "Unable to update for backward compatibility reasons.", Scope = "type", Target = "RunSettings.SDLVersion")]
        [DataMember(Name = "sdlVersion", IsRequired = false)]
        public string SDLVersion {
            get { return sdlVersion; }
            set { sdlVersion = value; }
        }

        [DataMember(Name = "bugDBInfo", IsRequired = false)]
        public BugDBInfo BugDBInfo {
            get { return bugDBInfo; }
            set { bugDBInfo = value; }
        }

        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Required for backward compatibility.", Scope = "member", Target = "RunSettings.ContractAssemblies")]
        [DataMember(Name = "contractAssemblies", IsRequired = false)]
        public List<string> ContractAssemblies {
            get { return contractAssemblies; }
            set { contractAssemblies = value; }
        }
    }

    /// <summary>
    /// Not an Item. None of its members is marked required, so null values are simply left out of
    /// the output.
    /// </summary>
    [DataContract(Name = "bugDBInfo")]
    public class BugDBInfo {
        private string application;
        private string product;
        private string domain;
        private string issueType;

        [DataMember(Name = "application")]
        public string Application {
            get { return application; }
            set { application = value; }
        }

        [DataMember(Name = "domain")]
        public string Domain {
            get { return domain; }
            set { domain = value; }
        }

        [DataMember(Name = "issueType")]
        public string IssueType {
            get { return issueType; }
            set { issueType = value; }
        }

        [DataMember(Name = "product")]
        public string Product {
            get { return product; }
            set { product = value; }
        }
    }
}
