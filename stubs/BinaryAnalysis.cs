// Stand-in for the host's debug-information reader (namespace Microsoft.MSEC.BinaryAnalysis), which
// reads a binary's PDB through the Windows-only DIA library, and for DIA's symbol tags
// (Dia2Lib.SymTagEnum). No PDB reader can be had here, so the debug information is loaded from a
// plain XML description beside the binary, FILE.debuginfo.xml (its form is in the README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace Dia2Lib
{
    public enum SymTagEnum
    {
        SymTagFunctionType = 13,
        SymTagPointerType = 14,
        SymTagArrayType = 15,
        SymTagBaseType = 16
    }
}

namespace Microsoft.MSEC.BinaryAnalysis
{
    public enum DLLCharacteristic
    {
        IMAGE_DLLCHARACTERISTICS_DYNAMIC_BASE = 0x40
    }

    public enum ImageFileCharacteristics
    {
        IMAGE_FILE_RELOCS_STRIPPED = 0x1
    }

    public enum Language
    {
        C,
        CXX,
        CPlusPlus = CXX,
        Masm,
        Cvtres,
        Import
    }

    public enum LocationType
    {
        Null,
        Static,
        TLS,
        RegRel,
        ThisRel,
        Enregistered,
        BitField,
        Slot,
        IlRel,
        MetaData,
        Constant
    }

    /// <summary>
    /// Thrown when a binary's debug information is missing or can't be read.
    /// </summary>
    public class DebugInfoException : Exception
    {
        public DebugInfoException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// The debug information of one binary.
    /// </summary>
    public class DebugInfo
    {
        private DebugInfo()
        {
            ObjectModules = new List<ObjectModule>();
            SectionContribs = new List<SectionContrib>();
            GlobalFunctions = new List<Function>();
            GlobalVariables = new List<Variable>();
            Segments = new Dictionary<uint, Segment>();
        }

        public List<ObjectModule> ObjectModules { get; private set; }

        public List<SectionContrib> SectionContribs { get; private set; }

        /// <summary>
        /// The functions of all modules.
        /// </summary>
        public List<Function> GlobalFunctions { get; private set; }

        public IList<Variable> GlobalVariables { get; private set; }

        /// <summary>
        /// The segments by section number.
        /// </summary>
        public Dictionary<uint, Segment> Segments { get; private set; }

        /// <summary>
        /// Loads a description; throws DebugInfoException when there is none or it can't be read.
        /// </summary>
        internal static DebugInfo Load(string descriptionPath)
        {
            try
            {
                DebugInfo di = new DebugInfo();
                XElement root = XDocument.Load(descriptionPath).Root;
                foreach (XElement element in root.Elements("module"))
                {
                    ObjectModule module = new ObjectModule(element);
                    di.ObjectModules.Add(module);
                    di.GlobalFunctions.AddRange(module.Functions);
                }
                foreach (XElement element in root.Elements("contrib"))
                {
                    di.SectionContribs.Add(new SectionContrib { Executable = Flag(element, "executable"), CompilandSymIndexId = Number(element, "module") });
                }
                foreach (XElement element in root.Elements("segment"))
                {
                    di.Segments.Add(Number(element, "number"), new Segment { Writable = Flag(element, "writable") });
                }
                foreach (XElement element in root.Elements("variable"))
                {
                    di.GlobalVariables.Add(new Variable(element));
                }
                return di;
            }
            catch (Exception e) when (!(e is DebugInfoException))
            {
                throw new DebugInfoException("Unable to load the debug information from " + descriptionPath + ": " + e.Message, e);
            }
        }

        internal static bool Flag(XElement element, string name)
        {
            return (bool?)element.Attribute(name) ?? false;
        }

        /// <summary>
        /// A number, decimal or hexadecimal with 0x; 0 when absent.
        /// </summary>
        internal static uint Number(XElement element, string name)
        {
            string text = (string)element.Attribute(name) ?? "0";
            return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? Convert.ToUInt32(text, 16) : uint.Parse(text, CultureInfo.InvariantCulture);
        }

        internal static T Parse<T>(string text) where T : struct
        {
            return (T)Enum.Parse(typeof(T), text, true);
        }
    }

    public class ObjectModule
    {
        private string name;

        internal ObjectModule(XElement element)
        {
            name = (string)element.Attribute("name");
            Lib = (string)element.Attribute("lib") ?? string.Empty;
            Language = DebugInfo.Parse<Language>((string)element.Attribute("language"));
            Compiler = (string)element.Attribute("compiler");
            CompilerVersion = VersionOf(element, "compilerVersion");
            CompilerFrontEndVersion = VersionOf(element, "frontEndVersion");
            WarningLevel = (int?)element.Attribute("warningLevel");
            DisabledWarnings = new List<int>();
            foreach (string warning in ((string)element.Attribute("disabledWarnings") ?? string.Empty).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                DisabledWarnings.Add(int.Parse(warning, CultureInfo.InvariantCulture));
            }
            HasSecurityChecks = (bool?)element.Attribute("securityChecks");
            SymIndexId = DebugInfo.Number(element, "id");
            Functions = new List<Function>();
            foreach (XElement function in element.Elements("function"))
            {
                Functions.Add(new Function(function));
            }
        }

        /// <summary>
        /// Empty when the module comes from no library.
        /// </summary>
        public string Lib { get; private set; }

        public Language Language { get; private set; }

        public string Compiler { get; private set; }

        public Version CompilerVersion { get; private set; }

        public Version CompilerFrontEndVersion { get; private set; }

        /// <summary>
        /// Null when the compiland records no warning level.
        /// </summary>
        public int? WarningLevel { get; private set; }

        public List<int> DisabledWarnings { get; private set; }

        public bool? HasSecurityChecks { get; private set; }

        public List<Function> Functions { get; private set; }

        public uint SymIndexId { get; private set; }

        public override string ToString()
        {
            return name;
        }

        private static Version VersionOf(XElement element, string name)
        {
            string text = (string)element.Attribute(name);
            return text == null ? null : new Version(text);
        }
    }

    public class SectionContrib
    {
        public bool Executable { get; internal set; }

        public uint CompilandSymIndexId { get; internal set; }
    }

    public class Segment
    {
        public bool Writable { get; internal set; }
    }

    public class Function
    {
        internal Function(XElement element)
        {
            Name = (string)element.Attribute("name");
            UndecoratedName = (string)element.Attribute("undecoratedName");
            IsManaged = DebugInfo.Flag(element, "managed");
            HasSecurityChecks = DebugInfo.Flag(element, "securityChecks");
            NoStackOrdering = DebugInfo.Flag(element, "noStackOrdering");
            HasAlloca = DebugInfo.Flag(element, "alloca");
            IsNaked = DebugInfo.Flag(element, "naked");
            IsSafeBuffers = DebugInfo.Flag(element, "safeBuffers");
        }

        public string Name { get; private set; }

        public string UndecoratedName { get; private set; }

        public bool IsManaged { get; private set; }

        public bool HasSecurityChecks { get; private set; }

        public bool NoStackOrdering { get; private set; }

        public bool HasAlloca { get; private set; }

        public bool IsNaked { get; private set; }

        public bool IsSafeBuffers { get; private set; }
    }

    /// <summary>
    /// The type of a symbol: its tag, and the type it holds or points to.
    /// </summary>
    public class SymbolType
    {
        public Dia2Lib.SymTagEnum SymbolTag { get; internal set; }

        public SymbolType Type { get; internal set; }

        /// <summary>
        /// A tag as the description names it: function, pointer, array or base; null when absent.
        /// </summary>
        internal static SymbolType Of(string tag, SymbolType inner)
        {
            return tag == null ? null : new SymbolType { SymbolTag = DebugInfo.Parse<Dia2Lib.SymTagEnum>("SymTag" + tag + "Type"), Type = inner };
        }
    }

    public class Variable
    {
        internal Variable(XElement element)
        {
            Name = (string)element.Attribute("name");
            Type = SymbolType.Of((string)element.Attribute("type"), SymbolType.Of((string)element.Attribute("of"), null));
            LocationType = DebugInfo.Parse<LocationType>((string)element.Attribute("location") ?? "Null");
            AddressSection = DebugInfo.Number(element, "section");
            AddressOffset = DebugInfo.Number(element, "offset");
            RVA = DebugInfo.Number(element, "rva");
        }

        public string Name { get; private set; }

        public SymbolType Type { get; private set; }

        public LocationType LocationType { get; private set; }

        public uint AddressSection { get; private set; }

        public uint AddressOffset { get; private set; }

        public uint RVA { get; private set; }
    }
}
