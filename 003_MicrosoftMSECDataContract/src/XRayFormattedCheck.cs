namespace Microsoft.MSEC.DataContract
{
    using System;
    using Microsoft.MSEC.Serialization;

    [DataContract(Name = "item")]
    public abstract class XRayFormattedAbstractCheck : Check
    {
        /// <summary>
        /// Title, Description, Details, Action and Severity are required, so each must be set
        /// before writing; only HelpLink may be left out.
        /// </summary>
        [DataMember(Name = "title", IsRequired = true)]
        public string Title
        {
            get;
            set;
        }

        [DataMember(Name = "description", IsRequired = true)]
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Details specific to the issue.
        /// Should contain more information than the higher-level Description element.
        /// </summary>
        [DataMember(Name = "details", IsRequired = true)]
        public string Details
        {
            get;
            set;
        }

        [DataMember(Name = "action", IsRequired = true)]
        public string Action
        {
            get;
            set;
        }

        [DataMember(Name = "help", IsRequired = false)]
        public string HelpLink
        {
            get;
            set;
        }

        [DataMember(Name = "severity", IsRequired = true)]
        public int Severity
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Specialized Check class that includes all elements which are required for displaying a check result
    /// on the WPA dashboard.
    /// </summary>
    [DataContract(Name = "item")]
    public sealed class XRayFormattedCheck : XRayFormattedAbstractCheck
    {
        public XRayFormattedCheck()
        {
        }
    }

    /// <summary>
    /// A general-purpose specialized Check class for accounts/users with potentially dangerous
    /// privileges.
    /// </summary>
    [DataContract(Name = "item")]
    public class SensitivePrivilegedAccounts : XRayFormattedAbstractCheck
    {
        /// <summary>
        /// Fixed settings for this issue kind. IssueClass is the display name and IssueType is the
        /// identifier, with severity 1.
        /// </summary>
        public SensitivePrivilegedAccounts()
        {
            Severity = 1;
            IssueClass = "Sensitive Privilege";
            IssueType = "sensitive_privilege";
            HelpLink = "http://docs.example/v1/DisplayOnlineDoc.aspx?entryID=141";
        }
    }

    /// <summary>
    /// Specialized signature class for issues with weak ACLs on key directories.
    /// </summary>
    [DataContract(Name = "item")]
    public class DirectoryWeakACLs : XRayFormattedAbstractCheck
    {
        /// <summary>
        /// The same pattern as SensitivePrivilegedAccounts, applied to folders with weak ACLs.
        /// </summary>
        public DirectoryWeakACLs()
        {
            Severity = 1;
            IssueClass = "Vulnerable Folder";
            IssueType = "file_folder_tampering";
            HelpLink = "http://docs.example/v1/DisplayOnlineDoc.aspx?entryID=417";
        }
    }

}
