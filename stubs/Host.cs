// Stand-in for the API of the host program that loads the checks (not in this project): the plug-in
// interface, its results, the default-on marker and the BinaryInfo it hands each check.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using ManagedMD;
using Microsoft.MSEC.BinaryAnalysis;

namespace Microsoft.MSEC.BinScope.Plugins
{
    /// <summary>
    /// A check that the host loads from the plug-in assembly and runs on each binary.
    /// </summary>
    public interface ICheck
    {
        bool Initialize(Dictionary<string, string> settings);

        bool CanCheck(BinaryInfo item);

        CheckResult Execute(BinaryInfo item, out Dictionary<string, object> additionalInfo);
    }

    /// <summary>
    /// The outcome of a check; each outcome goes by two names.
    /// </summary>
    public enum CheckResult
    {
        Success,
        Pass = Success,
        Failure,
        Fail = Failure,
        PluginError,
        UnableToVerify = PluginError
    }

    /// <summary>
    /// Marks a check that runs when no check is named.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class CheckOnByDefaultAttribute : Attribute
    {
    }

    /// <summary>
    /// A binary to check: its PE headers, read when it is made, and its debug information, loaded
    /// from the description FILE.debuginfo.xml beside it when a check asks for it.
    /// </summary>
    public class BinaryInfo
    {
        private DebugInfo debugInfo;

        public BinaryInfo(string path)
        {
            Path = path;
            PE = new PEFile(path);
            if (!PE.IsPEFile)
            {
                return;
            }
            PEHeaders headers = PE.Headers;
            Machine = (MachineType)headers.CoffHeader.Machine;
            bool executable = false;
            foreach (SectionHeader section in headers.SectionHeaders)
            {
                executable |= (section.SectionCharacteristics & SectionCharacteristics.MemExecute) != 0;
            }
            IsResourceOnly = !executable;
            if (headers.PEHeader == null)
            {
                return;
            }
            Subsystem = (SubsystemType)headers.PEHeader.Subsystem;
            OSVersion = new Version(headers.PEHeader.MajorOperatingSystemVersion, headers.PEHeader.MinorOperatingSystemVersion);
            IsKernelMode = headers.PEHeader.Subsystem == System.Reflection.PortableExecutable.Subsystem.Native;
            IsXBox = headers.PEHeader.Subsystem == System.Reflection.PortableExecutable.Subsystem.Xbox;
            if (headers.CorHeader != null)
            {
                IsPureManaged = (headers.CorHeader.Flags & CorFlags.ILOnly) != 0;
                IsManagedResourceOnly = true;
                using (PEReader reader = new PEReader(new MemoryStream(PE.Bytes)))
                {
                    MetadataReader metadata = reader.GetMetadataReader();
                    foreach (MethodDefinitionHandle method in metadata.MethodDefinitions)
                    {
                        IsManagedResourceOnly &= metadata.GetMethodDefinition(method).RelativeVirtualAddress == 0;
                    }
                }
            }
        }

        public string Path { get; private set; }

        public PEFile PE { get; private set; }

        /// <summary>
        /// Throws DebugInfoException when the binary has no readable description.
        /// </summary>
        public DebugInfo DI
        {
            get
            {
                if (debugInfo == null)
                {
                    debugInfo = DebugInfo.Load(Path + ".debuginfo.xml");
                }
                return debugInfo;
            }
        }

        public MachineType Machine { get; private set; }

        public SubsystemType Subsystem { get; private set; }

        /// <summary>
        /// The operating system version of the optional header; null when there is none.
        /// </summary>
        public Version OSVersion { get; private set; }

        public bool IsPureManaged { get; private set; }

        public bool IsManagedResourceOnly { get; private set; }

        public bool IsResourceOnly { get; private set; }

        public bool IsKernelMode { get; private set; }

        public bool IsXBox { get; private set; }
    }
}
