/*
 * Builds a minimal PE file on disk from public fields, so each test can change one header value.
 * The defaults describe a PE32 console image for i386 with one executable .text section at 0x1000.
 * Pe64 switches to PE32+ for AMD64, and Add and WithCookie append sections and fill data
 * directories. Write reads all fields as it lays out the file, so every change must come before
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Security.Tests.Checks
{
    /// <summary>
    /// Writes a small PE image for the checks to read: a DOS stub, the COFF header, an optional
    /// header (PE32 or PE32+) with 16 data directories, and the sections with their data.
    /// </summary>
    class TestImage
    {
        public class Section
        {
            public string Name;
            public uint VirtualAddress;
            public uint Characteristics;
            /// <summary>
            /// Write gives every section 0x200 bytes of raw data, the size of this default array.
            /// </summary>
            public byte[] Data = new byte[0x200];
        }

        /// <summary>
        /// Section flags from the PE format: Code is code, execute and read; ReadOnlyData is
        /// initialized data and read; Data adds write.
        /// </summary>
        public const uint Code = 0x60000020, ReadOnlyData = 0x40000040, Data = 0xC0000040;

        public bool Is64Bit;
        public bool NoOptionalHeader;
        public ushort Machine = 0x14c;
        public ushort Characteristics = 0x0102;
        public ushort Subsystem = 3;
        public ushort OSMajor = 6;
        public ushort DllCharacteristics;
        public ulong ImageBase = 0x400000;
        /// <summary>
        /// Sixteen data directories, each with an RVA at [i, 0] and a size at [i, 1]. Index 1 is
        /// the import table and index 10 the load configuration.
        /// </summary>
        public uint[,] Directories = new uint[16, 2];
        public List<Section> Sections = new List<Section> { new Section { Name = ".text", VirtualAddress = 0x1000, Characteristics = Code } };

        public static TestImage Pe64()
        {
            return new TestImage { Is64Bit = true, Machine = 0x8664, Characteristics = 0x0022, ImageBase = 0x140000000 };
        }

        public Section Add(string name, uint virtualAddress, uint characteristics)
        {
            Section section = new Section { Name = name, VirtualAddress = virtualAddress, Characteristics = characteristics };
            Sections.Add(section);
            return section;
        }

        /// <summary>
        /// A load configuration in .rdata whose SecurityCookie points at the cookie in .data.
        /// </summary>
        public TestImage WithCookie(ulong cookie)
        {
            Section rdata = Add(".rdata", 0x2000, ReadOnlyData);
            Section data = Add(".data", 0x3000, Data);
            // Writes ImageBase + 0x3008, the address of offset 8 in .data, into the SecurityCookie
            // field: 0x3C in PE32, 0x58 in PE32+. The next line stores the cookie there as 4 or 8
            // bytes.
            BitConverter.GetBytes(ImageBase + 0x3008).CopyTo(rdata.Data, Is64Bit ? 0x58 : 0x3C);
            (Is64Bit ? BitConverter.GetBytes(cookie) : BitConverter.GetBytes((uint)cookie)).CopyTo(data.Data, 8);
            // Directory 10 points at the start of .rdata, with a size that covers the cookie
            // field.
            Directories[10, 0] = 0x2000;
            Directories[10, 1] = Is64Bit ? 0x70u : 0x48u;
            return this;
        }

        public string Write(string directory)
        {
            string path = Path.Combine(directory, "app.exe");
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                // MZ signature, then the offset at 0x3C pointing to 0x40, where the PE signature
                // and the COFF header follow.
                w.Write((ushort)0x5A4D);
                w.Seek(0x3C, SeekOrigin.Begin);
                w.Write(0x40);
                w.Write(0x4550);
                w.Write(Machine);
                w.Write((ushort)Sections.Count);
                // Time stamp, symbol table pointer and symbol count, all zero.
                w.Write(0);
                w.Write(0);
                w.Write(0);
                // SizeOfOptionalHeader: 224 for PE32 and 240 for PE32+, matching the bytes written
                // below; 0 with NoOptionalHeader.
                w.Write((ushort)(NoOptionalHeader ? 0 : Is64Bit ? 240 : 224));
                w.Write(Characteristics);
                if (!NoOptionalHeader)
                {
                    w.Write((ushort)(Is64Bit ? 0x20b : 0x10b));
                    // Linker versions and the three code and data sizes, left zero; the next two
                    // values are the entry point and BaseOfCode.
                    w.Write(new byte[14]);
                    w.Write(0x1000);
                    w.Write(0x1000);
                    // PE32 has a 4-byte BaseOfData and a 4-byte ImageBase, while PE32+ has only an
                    // 8-byte ImageBase, so both formats take 8 bytes here.
                    if (!Is64Bit)
                    {
                        w.Write(0);
                        w.Write((uint)ImageBase);
                    }
                    else
                    {
                        w.Write(ImageBase);
                    }
                    // Section alignment 0x1000 and file alignment 0x200.
                    w.Write(0x1000);
                    w.Write(0x200);
                    w.Write(OSMajor);
                    // Minor OS, image and subsystem versions and Win32VersionValue, all zero.
                    w.Write(new byte[14]);
                    // SizeOfImage assumes one 0x1000 page per section after the headers: three
                    // sections give 0x4000.
                    w.Write(0x1000 * (Sections.Count + 1));
                    w.Write(0x400);
                    w.Write(0);
                    w.Write(Subsystem);
                    w.Write(DllCharacteristics);
                    // Stack and heap reserve and commit sizes: four 4-byte fields in PE32, four
                    // 8-byte fields in PE32+.
                    w.Write(new byte[Is64Bit ? 32 : 16]);
                    w.Write(0);
                    w.Write(16);
                    for (int i = 0; i < 16; i++)
                    {
                        w.Write(Directories[i, 0]);
                        w.Write(Directories[i, 1]);
                    }
                }
                // 40-byte section headers; a name longer than 8 bytes makes CopyTo throw.
                for (int i = 0; i < Sections.Count; i++)
                {
                    byte[] name = new byte[8];
                    Encoding.ASCII.GetBytes(Sections[i].Name).CopyTo(name, 0);
                    w.Write(name);
                    w.Write(0x200);
                    w.Write(Sections[i].VirtualAddress);
                    w.Write(0x200);
                    // Raw data sits at 0x400 plus 0x200 per index, so the third section starts at
                    // 0x800. 0x400 is also SizeOfHeaders, and all headers must fit below it.
                    w.Write(0x400 + 0x200 * i);
                    w.Write(new byte[12]);
                    w.Write(Sections[i].Characteristics);
                }
                for (int i = 0; i < Sections.Count; i++)
                {
                    w.Seek(0x400 + 0x200 * i, SeekOrigin.Begin);
                    w.Write(Sections[i].Data);
                }
            }
            return path;
        }
    }
}
