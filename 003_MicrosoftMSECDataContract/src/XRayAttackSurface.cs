namespace Microsoft.MSEC.DataContract
{
    using System;
    using Microsoft.MSEC.Serialization;

    /// <summary>
    /// AttackSurface representing an administrator account
    /// </summary>
    [DataContract(Name = "item")]
    public class XRayAdminAccount : AttackSurface
    {
        /// <summary>
        /// With no sid, a random GUID becomes the Key, so two accounts made this way never share a
        /// key.
        /// </summary>
        public XRayAdminAccount()
            : base()
        {
            Key = Guid.NewGuid().ToString();
            base.Category = "Account";
        }

        public XRayAdminAccount(string name, string sid, string use)
        {
            // The sid becomes the Key, so two records for the same account get the same Key.
            Key = sid;
            Name = name;
            Use = use;
            base.Category = "Account";
        }

        /// <summary>
        /// Human readable account name
        /// </summary>
        [DataMember(Name = "name", IsRequired = false)]
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// how the account is used on the system
        /// </summary>
        [DataMember(Name = "use", IsRequired = false)]
        public string Use
        {
            get;
            set;
        }
    }

    /// <summary>
    /// AttackSurface representing a server account
    /// </summary>
    [DataContract(Name = "item")]
    public class XRayServiceAccount : AttackSurface
    {
        /// <summary>
        /// Same key rules as XRayAdminAccount, with the GUID used when no sid is given.
        /// </summary>
        public XRayServiceAccount()
            : base()
        {
            Key = Guid.NewGuid().ToString();
            base.Category = "Account";
        }

        public XRayServiceAccount(string name, string sid, string use)
        {
            Key = sid;
            Name = name;
            Use = use;
            base.Category = "Account";
        }

        /// <summary>
        /// Human readable account name
        /// </summary>
        [DataMember(Name = "name", IsRequired = false)]
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// how the account is used on the system
        /// </summary>
        [DataMember(Name = "use", IsRequired = false)]
        public string Use
        {
            get;
            set;
        }
    }
}
