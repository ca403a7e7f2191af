/*
 * Exercises the checks that read PE headers, each against an image that TestImage writes with one
 * or two fields changed from its defaults. The shared info field receives the dictionary from each
 * Execute. Applies covers the images a check refuses through CanCheck.
 */
using System.Collections.Generic;
using Microsoft.MSEC.BinScope.Plugins;
using Xunit;
using static Security.Tests.Checks.CheckRun;

namespace Security.Tests.Checks
{
    /// <summary>
    /// The checks that read the PE headers.
    /// </summary>
    public class PeChecksTests
    {
        /// <summary>
        /// Standard PE DllCharacteristics flags for high-entropy ASLR, dynamic base and NX
        /// compatibility; images combine them with |.
        /// </summary>
        const ushort HighEntropyVa = 0x20, DynamicBase = 0x40, NxCompat = 0x100;

        Dictionary<string, object> info;

        [Fact]
        public void DBCheckFailsAnImageWithoutDynamicBase()
        {
            // The default image has DllCharacteristics 0, so dynamic base is missing.
            Assert.Equal(CheckResult.Failure, Run(new DBCheck(), new TestImage(), out info));
            Assert.Equal("Image does NOT support \"Dynamic Base\" (required) and was not built for Windows CE devicesWACK failure", info["Information"]);
        }

        [Fact]
        public void DBCheckBranches()
        {
            Assert.Equal(CheckResult.Success, Run(new DBCheck(), new TestImage { DllCharacteristics = DynamicBase }, out info));
            Assert.Equal("Image supports \"/DYNAMICBASE\" (required)", info["Information"]);

            // 0x0103 adds the relocations-stripped flag 0x0001 to the default 0x0102, and that
            // fails even with dynamic base set.
            Assert.Equal(CheckResult.Failure, Run(new DBCheck(), new TestImage { DllCharacteristics = DynamicBase, Characteristics = 0x0103 }, out info));
            Assert.Equal("Image has the relocation section stripped", info["Failure"]);

            // Subsystem 9 with OS major version 7 and a .reloc section succeeds, with a note about
            // the missing WinCE build version attribute.
            TestImage winCe = new TestImage { Subsystem = 9, OSMajor = 7 };
            winCe.Add(".reloc", 0x2000, TestImage.ReadOnlyData);
            Assert.Equal(CheckResult.Success, Run(new DBCheck(), winCe, out info));
            Assert.StartsWith("Image is missing it's WinCE build version attribute", (string)info["Information"]);

            // The check doesn't apply to subsystem 9 with OS major version 6, nor to subsystems 1
            // and 14.
            Assert.False(Applies(new DBCheck(), new TestImage { Subsystem = 9, OSMajor = 6 }));
            Assert.False(Applies(new DBCheck(), new TestImage { Subsystem = 1 }));
            Assert.False(Applies(new DBCheck(), new TestImage { Subsystem = 14 }));
        }

        [Fact]
        public void DefaultGSCookieCheckFailsAnotherCookie()
        {
            // A 32-bit cookie other than the accepted one fails, and the information shows it in
            // upper-case hex.
            Assert.Equal(CheckResult.Fail, Run(new DefaultGSCookieCheck(), new TestImage().WithCookie(0x12345678), out info));
            Assert.Equal("Cookie is 12345678.", info["Information"]);
            Assert.Equal("The default /GS cookie value is incorrect.WACK failure", info["Failure"]);
        }

        [Fact]
        public void DefaultGSCookieCheckBranches()
        {
            // A PE32 image passes with 0xbb40e64e and a PE32+ image with the 48-bit value. The
            // 32-bit value in a PE32+ image fails, so the accepted cookie depends on the format.
            Assert.Equal(CheckResult.Pass, Run(new DefaultGSCookieCheck(), new TestImage().WithCookie(0xbb40e64e), out info));
            Assert.Equal(CheckResult.Pass, Run(new DefaultGSCookieCheck(), TestImage.Pe64().WithCookie(0x2B992DDFA232), out info));
            Assert.Equal("Cookie is 2B992DDFA232.", info["Information"]);
            Assert.Equal(CheckResult.Fail, Run(new DefaultGSCookieCheck(), TestImage.Pe64().WithCookie(0xbb40e64e), out info));

            // An image without a load configuration directory fails, and the information starts
            // with "LOAD_CONFIG absent".
            Assert.Equal(CheckResult.Fail, Run(new DefaultGSCookieCheck(), new TestImage(), out info));
            Assert.StartsWith("LOAD_CONFIG absent.", (string)info["Information"]);

            Assert.False(Applies(new DefaultGSCookieCheck(), new TestImage { Subsystem = 14 }));
        }

        [Fact]
        public void ExecutableImportsCheckFailsImportsInsideAnExecutableSection()
        {
            TestImage image = new TestImage();
            // Directory 1 is the import table. RVA 0x1010 with size 0x28 lies inside .text (0x1000
            // to 0x1200), an executable section, and the failure names it.
            image.Directories[1, 0] = 0x1010;
            image.Directories[1, 1] = 0x28;
            Assert.Equal(CheckResult.Failure, Run(new ExecutableImportsCheck(), image, out info));
            Assert.Equal("Import table in the \"Executable\" section (fix with EDITBIN or LINK's /SECTION option): .text", info["Failure"]);

            // Moving the table to a read-only .idata section at 0x2000 passes.
            image.Add(".idata", 0x2000, TestImage.ReadOnlyData);
            image.Directories[1, 0] = 0x2000;
            Assert.Equal(CheckResult.Success, Run(new ExecutableImportsCheck(), image, out info));
        }

        [Fact]
        public void FourGbCheckFailsALowBaseAddress()
        {
            TestImage image = TestImage.Pe64();
            image.DllCharacteristics = DynamicBase;
            // 0x10000000 lies below 4 GB (0x100000000) and fails; 0x140000000 lies above it and
            // passes.
            image.ImageBase = 0x10000000;
            Assert.Equal(CheckResult.Failure, Run(new FourGbCheck(), image, out info));
            Assert.Equal("The base address is 0x10000000, which is &lt;4Gb (FAIL)", info["BaseAddress"]);

            image.ImageBase = 0x140000000;
            Assert.Equal(CheckResult.Success, Run(new FourGbCheck(), image, out info));
            // A PE32 image is outside this check.
            Assert.False(Applies(new FourGbCheck(), new TestImage { DllCharacteristics = DynamicBase }));
        }

        [Fact]
        public void HighEntropyVACheckFailsWithoutHighEntropyVa()
        {
            TestImage image = TestImage.Pe64();
            image.DllCharacteristics = DynamicBase;
            Assert.Equal(CheckResult.Fail, Run(new HighEntropyVACheck(), image, out info));
            Assert.True(info.ContainsKey("Failure"));

            image.DllCharacteristics = DynamicBase | HighEntropyVa;
            Assert.Equal(CheckResult.Pass, Run(new HighEntropyVACheck(), image, out info));
            // Replacing Pe64's 0x0022 with 0x0002 drops 0x0020, the large-address-aware flag in
            // the PE format. That fails the check even with HighEntropyVa set.
            image.Characteristics = 0x0002;
            Assert.Equal(CheckResult.Fail, Run(new HighEntropyVACheck(), image, out info));
        }

        [Fact]
        public void NXCheckFailsWithoutNxCompat()
        {
            Assert.Equal(CheckResult.Fail, Run(new NXCheck(), new TestImage(), out info));
            Assert.Equal("Image does NOT support \"/NXCOMPAT\"WACK failure", info["Information"]);

            Assert.Equal(CheckResult.Pass, Run(new NXCheck(), new TestImage { DllCharacteristics = NxCompat }, out info));
            // NXCheck doesn't apply to a PE32+ image.
            Assert.False(Applies(new NXCheck(), TestImage.Pe64()));
        }

        [Fact]
        public void WithoutAnOptionalHeaderTheHeaderChecksCannotVerify()
        {
            // SizeOfOptionalHeader is written as 0 and the header is left out. DBCheck reports
            // PluginError, NXCheck and DefaultGSCookieCheck report UnableToVerify, and
            // HighEntropyVACheck refuses the image.
            TestImage image = new TestImage { NoOptionalHeader = true };
            Assert.Equal(CheckResult.PluginError, Run(new DBCheck(), image, out info));
            Assert.Equal("Not a Windows PE file (Optional Header is missing)", info["Information"]);
            Assert.Equal(CheckResult.UnableToVerify, Run(new NXCheck(), image, out info));
            Assert.Equal(CheckResult.UnableToVerify, Run(new DefaultGSCookieCheck(), image, out info));
            Assert.False(Applies(new HighEntropyVACheck(), image));
        }
    }
}
