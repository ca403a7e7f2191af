// Stand-in for the host's PE header reader (namespaces ManagedMD and ManagedMD.Utils), with the
// members that the checks use. The parsing is handed on to System.Reflection.PortableExecutable;
// GetField returns each field boxed as the checks cast it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.PortableExecutable;
using System.Text;
using ManagedMD.Utils;

namespace ManagedMD
{
    public enum MachineType
    {
        I386 = 0x14c,
        AMD64 = 0x8664
    }

    public enum SubsystemType
    {
        IMAGE_SUBSYSTEM_WINDOWS_CE_GUI = 9,
        WinCEGui = IMAGE_SUBSYSTEM_WINDOWS_CE_GUI
    }

    public enum ImageDataDirectories
    {
        Import = 1
    }

    /// <summary>
    /// A PE image read from a file. A missing file, or one that is not PE, gives IsPEFile false.
    /// </summary>
    public class PEFile
    {
        public PEFile(string path)
        {
            try
            {
                Bytes = File.ReadAllBytes(path);
                int peOffset = BitConverter.ToInt32(Bytes, 0x3C);
                if (Bytes[0] != 'M' || Bytes[1] != 'Z' || BitConverter.ToUInt32(Bytes, peOffset) != 0x4550)
                {
                    return;
                }
                // Without an optional header the COFF header is read on its own, so the reader
                // does not take the section table for one.
                int coffOffset = BitConverter.ToUInt16(Bytes, peOffset + 20) == 0 ? peOffset + 4 : 0;
                Headers = new PEHeaders(new MemoryStream(Bytes, coffOffset, Bytes.Length - coffOffset));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is BadImageFormatException)
            {
                Headers = null;
            }
        }

        internal byte[] Bytes { get; private set; }

        internal PEHeaders Headers { get; private set; }

        public bool IsPEFile
        {
            get { return Headers != null; }
        }

        public bool Is64Bit
        {
            get { return OptionalHeader != null && Headers.PEHeader.Magic == PEMagic.PE32Plus; }
        }

        public ImageFileHeader FileHeader
        {
            get { return new ImageFileHeader(Headers.CoffHeader); }
        }

        public ImageOptionalHeader OptionalHeader
        {
            get { return Headers.PEHeader == null ? null : new ImageOptionalHeader(Headers.PEHeader, Bytes); }
        }

        public ImageSectionHeader[] SectionHeaders
        {
            get { return Headers.SectionHeaders.Select(section => new ImageSectionHeader(section)).ToArray(); }
        }

        /// <summary>
        /// Turns a pointer holding an RVA into one at that RVA's offset in the file.
        /// </summary>
        public SafePointer RVA2VA(SafePointer rva)
        {
            int index = Headers.GetContainingSectionIndex(rva.Address);
            if (index < 0)
            {
                throw new BadImageFormatException(string.Format("RVA 0x{0:X} lies in no section", rva.Address));
            }
            SectionHeader section = Headers.SectionHeaders[index];
            return new SafePointer(Bytes, rva.Address - section.VirtualAddress + section.PointerToRawData);
        }
    }

    public class ImageFileHeader
    {
        private CoffHeader header;

        public enum Fields
        {
            Characteristics
        }

        [Flags]
        public enum Characteristics
        {
            LargeAddressAware = 0x20
        }

        internal ImageFileHeader(CoffHeader header)
        {
            this.header = header;
        }

        public object GetField(Fields field)
        {
            return (ushort)header.Characteristics;
        }
    }

    public class ImageOptionalHeader
    {
        private PEHeader header;

        public enum Fields
        {
            DllCharacteristics,
            ImageBase
        }

        [Flags]
        public enum DllCharacteristics
        {
            HighEntropyVa = 0x20,
            DynamicBase = 0x40,
            NxCompat = 0x100
        }

        internal ImageOptionalHeader(PEHeader header, byte[] bytes)
        {
            this.header = header;
            DirectoryEntry[] entries = new DirectoryEntry[]
            {
                header.ExportTableDirectory, header.ImportTableDirectory, header.ResourceTableDirectory,
                header.ExceptionTableDirectory, header.CertificateTableDirectory, header.BaseRelocationTableDirectory,
                header.DebugTableDirectory, header.CopyrightTableDirectory, header.GlobalPointerTableDirectory,
                header.ThreadLocalStorageTableDirectory, header.LoadConfigTableDirectory, header.BoundImportTableDirectory,
                header.ImportAddressTableDirectory, header.DelayImportTableDirectory, header.CorHeaderTableDirectory,
                new DirectoryEntry()
            };
            DirectoryEntries = new ImageDataDirectory[Math.Min(header.NumberOfRvaAndSizes, entries.Length)];
            for (int i = 0; i < DirectoryEntries.Length; i++)
            {
                DirectoryEntries[i] = new ImageDataDirectory(entries[i], bytes);
            }
        }

        /// <summary>
        /// The image's NumberOfRvaAndSizes data directories.
        /// </summary>
        public ImageDataDirectory[] DirectoryEntries { get; private set; }

        public object GetField(Fields field)
        {
            if (field == Fields.DllCharacteristics)
            {
                return (ushort)header.DllCharacteristics;
            }
            if (header.Magic == PEMagic.PE32Plus)
            {
                return header.ImageBase;
            }
            return (uint)header.ImageBase;
        }
    }

    public class ImageDataDirectory
    {
        private DirectoryEntry entry;
        private byte[] bytes;

        public enum Fields
        {
            VirtualAddress,
            Address = VirtualAddress,
            Size
        }

        internal ImageDataDirectory(DirectoryEntry entry, byte[] bytes)
        {
            this.entry = entry;
            this.bytes = bytes;
        }

        /// <summary>
        /// The address is a SafePointer holding the RVA; the size is a uint.
        /// </summary>
        public object GetField(Fields field)
        {
            if (field == Fields.Size)
            {
                return (uint)entry.Size;
            }
            return new SafePointer(bytes, entry.RelativeVirtualAddress);
        }
    }

    public class ImageSectionHeader
    {
        private SectionHeader header;

        public enum Fields
        {
            Name,
            VirtualSize,
            VirtualAddress,
            SizeOfRawData,
            PointerToRawData,
            Characteristics
        }

        internal ImageSectionHeader(SectionHeader header)
        {
            this.header = header;
        }

        /// <summary>
        /// The name is the 8 name bytes, each boxed; the other fields are uints.
        /// </summary>
        public object GetField(Fields field)
        {
            switch (field)
            {
                case Fields.Name:
                    byte[] name = new byte[8];
                    Encoding.UTF8.GetBytes(header.Name, 0, header.Name.Length, name, 0);
                    return Array.ConvertAll(name, b => (object)b);
                case Fields.VirtualSize:
                    return (uint)header.VirtualSize;
                case Fields.VirtualAddress:
                    return (uint)header.VirtualAddress;
                case Fields.SizeOfRawData:
                    return (uint)header.SizeOfRawData;
                case Fields.PointerToRawData:
                    return (uint)header.PointerToRawData;
                default:
                    return (uint)header.SectionCharacteristics;
            }
        }
    }

    /// <summary>
    /// The load configuration of a PE32 image, at a pointer into the file.
    /// </summary>
    public class ImageLoadConfigDirectory32
    {
        private SafePointer position;

        public enum Fields
        {
            SecurityCookie
        }

        public ImageLoadConfigDirectory32(SafePointer position)
        {
            this.position = position;
        }

        public object GetField(Fields field)
        {
            SafePointer cookie = position;
            cookie.Address += 0x3C;
            return BitConverter.ToUInt32(cookie.GetBytes(4), 0);
        }
    }

    /// <summary>
    /// The load configuration of a PE32+ image, at a pointer into the file.
    /// </summary>
    public class ImageLoadConfigDirectory64
    {
        private SafePointer position;

        public enum Fields
        {
            SecurityCookie
        }

        public ImageLoadConfigDirectory64(SafePointer position)
        {
            this.position = position;
        }

        public object GetField(Fields field)
        {
            SafePointer cookie = position;
            cookie.Address += 0x58;
            return BitConverter.ToUInt64(cookie.GetBytes(8), 0);
        }
    }
}

namespace ManagedMD.Utils
{
    /// <summary>
    /// A position in a file's bytes.
    /// </summary>
    public struct SafePointer
    {
        private byte[] bytes;

        internal SafePointer(byte[] bytes, int address)
        {
            this.bytes = bytes;
            Address = address;
        }

        public int Address { get; set; }

        /// <summary>
        /// Reads count bytes at the position; throws when they run past the end of the file.
        /// </summary>
        public byte[] GetBytes(int count)
        {
            byte[] result = new byte[count];
            Array.Copy(bytes, Address, result, 0, count);
            return result;
        }
    }
}
