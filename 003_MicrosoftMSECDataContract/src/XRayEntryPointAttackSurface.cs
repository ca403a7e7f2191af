namespace Microsoft.MSEC.DataContract
{
    using System;
    using System.Collections.Generic;
    using Microsoft.MSEC.Serialization;

    /// <summary>
    /// A file registration within the registry
    /// </summary>
    [DataContract(Name = "item")]
    public class FileRegistration : ActionableAttackSurface
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public FileRegistration()
            : base()
        {
            // Every entry point type below sets the same defaults: no help link and severity 2.
            // Only the category changes between types.
            HelpLink = null;
            Severity = 2;
            base.Category = AttackSurfaceCategory.External.ToString();
        }
    }

    /// <summary>
    /// A named pipe whose ACLs give read access to anonymous users
    /// </summary>
    [DataContract(Name = "item")]
    public class NullNamedPipes : ActionableAttackSurface
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public NullNamedPipes()
            : base()
        {
            HelpLink = null;
            Severity = 2;
            // Some categories here come from AttackSurfaceCategory and others are free strings, so
            // code that matches on Category has to handle both.
            base.Category = "Namedpipe";
        }
    }

    /// <summary>
    /// A registered ActiveX control (COM server inheriting from IOleObject)
    /// </summary>
    [DataContract(Name = "item")]
    public class ActiveXControl : ActionableAttackSurface
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public ActiveXControl()
            : base()
        {
            HelpLink = null;
            Severity = 2;
            base.Category = AttackSurfaceCategory.COM.ToString();
        }
    }

    /// <summary>
    /// A registered protocol handler
    /// </summary>
    [DataContract(Name = "item")]
    public class ProtocolHandler : ActionableAttackSurface
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public ProtocolHandler()
            : base()
        {
            HelpLink = null;
            Severity = 2;
            base.Category = "PluggableProtocol";
        }
    }

    /// <summary>
    /// The DCOM runtime default permissions
    /// </summary>
    [DataContract(Name = "item")]
    public class DCOMDefaultPermissions : ActionableAttackSurface
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public DCOMDefaultPermissions()
            : base()
        {
            HelpLink = null;
            Severity = 2;
            base.Category = "DcomDefaultAcls";
        }
    }

    /// <summary>
    /// A DCOM server that is registered in the class store or a LocalServer
    /// </summary>
    [DataContract(Name = "item")]
    public class DCOMServer : ActionableAttackSurface
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public DCOMServer()
            : base()
        {
            HelpLink = null;
            Severity = 2;
            base.Category = AttackSurfaceCategory.COM.ToString();
        }
    }

    /// <summary>
    /// COM server registered in the IEElevationList:Addins
    /// registry key
    /// </summary>
    [DataContract(Name = "item")]
    public class IEElevationList : ActionableAttackSurface
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public IEElevationList()
            : base()
        {
            HelpLink = null;
            Severity = 2;
            base.Category = "IEElevationList";
        }
    }

    /// <summary>
    /// AppID of a DCOM server whose AccessPermission value is protected and whose custom
    /// security descriptor allows general remote activation or launch of the server.
    /// </summary>
    [DataContract(Name = "item")]
    public class DCOMAppIDs : ActionableAttackSurface
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public DCOMAppIDs()
            : base()
        {
            HelpLink = null;
            Severity = 2;
            base.Category = "AppID";
        }
    }

    /// <summary>
    /// Base class for all XRay securable objects like files, folders,
    /// registry keys, ports, etc.  This is generally used as a child
    /// Target.  For example, an active X control may be contained within
    /// a signed Microsoft control, but that is non-editable.
    /// </summary>
    [DataContract]
    public class XRaySecurableObject : Target
    {
        /// <summary>
        /// There is no parameterless constructor, so every securable object needs a key and a
        /// security descriptor.
        /// </summary>
        public XRaySecurableObject(string key, string securityDescriptor)
        {
            Key = key;
            SecurityDescriptor = securityDescriptor;
        }

        /// <summary>
        /// SecurityDescriptor defined in string format (SDDL)
        /// </summary>
        [DataMember(Name = "SecurityDescriptor", IsRequired = true)]
        public string SecurityDescriptor
        {
            get;
            set;
        }
    }

    /// <summary>
    /// A file or folder entity
    /// </summary>
    [DataContract(Name = "target")]
    public class XRayFileOrFolder : XRaySecurableObject
    {
        public XRayFileOrFolder(string path, string securityDescriptor)
            : base(path, securityDescriptor)
        {
            SetCategory(AttackSurfaceCategory.File);
        }
    }

    /// <summary>
    /// A registry key
    /// </summary>
    [DataContract(Name = "target")]
    public class XRayRegistryKey : XRaySecurableObject
    {
        public XRayRegistryKey(string path, string securityDescriptor)
            : base(path, securityDescriptor)
        {
            SetCategory(AttackSurfaceCategory.Registry);
        }
    }

    /// <summary>
    /// A service configuration object, e.g. changing the executable path
    /// </summary>
    [DataContract(Name = "target")]
    public class XRayServiceConfiguration : XRaySecurableObject
    {
        public XRayServiceConfiguration(string name, string securityDescriptor)
            : base(name, securityDescriptor)
        {
            base.Category = "Service Configuration";
        }
    }

    /// <summary>
    /// A process
    /// </summary>
    [DataContract(Name = "target")]
    public class XRayProcess : XRaySecurableObject
    {
        /// <summary>
        /// The key is name plus ":" plus owner, for example "svc.exe:SYSTEM", so the same process
        /// name under two owners gives two distinct keys.
        /// </summary>
        public XRayProcess(string name, string owner, string securityDescriptor)
            : base(name + ":" + owner, securityDescriptor)
        {
            SetCategory(AttackSurfaceCategory.Process);
        }
    }

    /// <summary>
    /// A thread
    /// </summary>
    [DataContract(Name = "target")]
    public class XRayThread : XRaySecurableObject
    {
        /// <summary>
        /// Uses the same key rule as XRayProcess.
        /// </summary>
        public XRayThread(string name, string owner, string securityDescriptor)
            : base(name + ":" + owner, securityDescriptor)
        {
            base.Category = "Thread";
        }
    }

    /// <summary>
    /// A named pipe
    /// </summary>
    [DataContract(Name = "target")]
    public class XRayNamedPipe : XRaySecurableObject
    {
        public XRayNamedPipe(string name, string securityDescriptor)
            : base(name, securityDescriptor)
        {
            base.Category = "Named Pipe";
        }
    }

    /// <summary>
    /// A memory mapped section object.
    /// </summary>
    [DataContract(Name = "target")]
    public class XRayMemoryMappedSection : XRaySecurableObject
    {
        public XRayMemoryMappedSection(string name, string securityDescriptor)
            : base(name, securityDescriptor)
        {
            base.Category = "Memory Mapped Section";
        }
    }

    /// <summary>
    /// A securable object to model custom permissions on a COM class
    /// </summary>
    [DataContract(Name = "target")]
    public class XRayPermissions : XRaySecurableObject
    {
        public XRayPermissions(string name, string securityDescriptor)
            : base(name, securityDescriptor)
        {
            base.Category = "DCOM Permissions";
        }
    }

    /// <summary>
    /// Target with multiple "other" targets.
    /// </summary>
    [DataContract(Name = "target")]
    public class XRayMultipleObjectTarget : Target
    {
        public XRayMultipleObjectTarget(string key)
            : base()
        {
            Key = key;
        }

        /// <summary>
        /// Add a child securable object
        /// </summary>
        /// <param name="target"></param>
        public void AddSecurableObject(Target target)
        {
            // OtherTargets is created on the first add, so it stays null for a target that never
            // has children added.
            if (OtherTargets == null)
            {
                OtherTargets = new List<Target>();
            }

            OtherTargets.Add(target);
        }
    }

    /// <summary>
    /// A target for a service
    /// </summary>
    [DataContract(Name = "target")]
    public class XRayService : XRayMultipleObjectTarget
    {
        public XRayService(string name)
            : base(name)
        {
            base.Category = "Service";
        }
    }

    /// <summary>
    /// A COM clsid, e.g. for a control
    /// </summary>
    [DataContract(Name = "target")]
    public class XRayComClass : XRayMultipleObjectTarget
    {
        public XRayComClass(string clsid)
            : base(clsid)
        {
            SetCategory(AttackSurfaceCategory.COM);
        }
    }

    /// <summary>
    /// A COM control (deployable control), e.g. sample\eib.ocx
    /// </summary>
    [DataContract(Name = "target")]
    public class XRayDcomClass : XRayMultipleObjectTarget
    {
        public XRayDcomClass(string appId)
            : base(appId)
        {
            base.Category = "DCOM Class";
        }
    }
}
