/*
 * Exercises each check that reads debug information, passing it as an XML description written
 * beside a plain test image. Module builds one module element; by default it holds a single
 * function, so the module has code. The local Run executes a check, asserts its result and
 * flattens the info dictionary into one string for exact comparison.
 */
using System.Collections.Generic;
using Microsoft.MSEC.BinScope.Plugins;
using Xunit;
using static Security.Tests.Checks.CheckRun;

namespace Security.Tests.Checks
{
    /// <summary>
    /// The checks that read the debug information, given as a description beside the image.
    /// </summary>
    public class DebugInfoChecksTests
    {
        /// <summary>
        /// Marks a module as built by the compiler the warnings check judges. A module with another
        /// compiler is skipped, as module 4 in the warnings test shows.
        /// </summary>
        const string Msc = "compiler=\"Microsoft (R) Optimizing Compiler\"";
        const string Code = "<function name=\"f\"/>";

        Dictionary<string, object> info;

        /// <summary>
        /// Names and attributes are pasted in unescaped, so a name holding markup must already use
        /// entities such as &amp;lt;. The reports below carry such names in that escaped form.
        /// </summary>
        static string Module(int id, string name, string attributes, string functions = Code)
        {
            return "<module id=\"" + id + "\" name=\"" + name + "\" " + attributes + ">" + functions + "</module>";
        }

        /// <summary>
        /// The keys are joined with |, then =, then the values joined with |; two entries give
        /// k1|k2=v1|v2. An empty info gives just "=", which several branch tests assert.
        /// </summary>
        static string Run(ICheck check, string description, CheckResult expected, Dictionary<string, string> settings = null)
        {
            Dictionary<string, object> info;
            Assert.Equal(expected, CheckRun.Run(check, new TestImage().WithDebugInfo(description), out info, settings));
            return string.Join("|", info.Keys) + "=" + string.Join("|", info.Values);
        }

        /// <summary>
        /// Every debug-information check, for the theory that runs each of them without a
        /// description file.
        /// </summary>
        public static TheoryData<ICheck> DebugInfoChecks()
        {
            return new TheoryData<ICheck> { new CompilerVersionCheck(), new CompilerWarningsCheck(), new FunctionPointersCheck(), new GSCheck(), new GSFriendlyInitCheck(), new GSFunctionOptimizeCheck(), new GSFunctionSafeBuffersCheck(), new RSA32Check() };
        }

        [Theory]
        [MemberData(nameof(DebugInfoChecks))]
        public void WithoutDebugInformationACheckCannotVerify(ICheck check)
        {
            // new TestImage() writes no .debuginfo.xml, so loading fails. The check then reports
            // UnableToVerify, with the exception text under Exception.
            Assert.Equal(CheckResult.UnableToVerify, CheckRun.Run(check, new TestImage(), out info));
            Assert.StartsWith("Unable to load the debug information from ", (string)info["Exception"]);
        }

        [Fact]
        public void CompilerVersionCheckFailsAnOldCompiler()
        {
            string report = Run(new CompilerVersionCheck(), Module(1, "old&lt;1&gt;.obj", "language=\"C\" compilerVersion=\"15.0.0.0\" frontEndVersion=\"16.10.30716.24\""), CheckResult.Failure);
            Assert.Equal("Exception= (Compiler and linker must be version 16.10.30716.24 or greater..  Native and Managed modules must be built with a version greater than or equal to 10.10.30716.24.)\n  old&lt;1&gt;.obj: C build version: 15.0.0.0, frontend build version: 16.10.30716.24; \n", report);
        }

        [Fact]
        public void CompilerVersionCheckBranches()
        {
            // The lib is given with a directory and mixed case, yet the allow-list key
            // mylib.lib,cxx matches it. So the key uses the lower-case file name and the language.
            string listed = Module(1, "a.obj", "lib=\"libs/MyLib.lib\" language=\"CXX\" compilerVersion=\"15.0.0.0\" frontEndVersion=\"15.0.0.0\"");
            Dictionary<string, string> allowList = new Dictionary<string, string> { { "mylib.lib,cxx", "15.0.0.0" } };
            Run(new CompilerVersionCheck(), listed, CheckResult.Success, allowList);
            allowList["mylib.lib,cxx"] = "15.0.0.1";
            Run(new CompilerVersionCheck(), listed, CheckResult.Failure, allowList);
            // A value that isn't a version makes Initialize throw ApplicationException rather than
            // return false.
            Assert.Throws<System.ApplicationException>(() => new CompilerVersionCheck().Initialize(new Dictionary<string, string> { { "x.lib,c", "new" } }));

            Run(new CompilerVersionCheck(), Module(1, "r.res", "language=\"Cvtres\" compilerVersion=\"10.0.0.0\""), CheckResult.Failure);
            Run(new CompilerVersionCheck(), Module(1, "r.res", "language=\"Cvtres\" compilerVersion=\"10.10.30716.24\""), CheckResult.Success);

            // Version 16.0.20000.0 fails on the default subsystem 3 but passes when the image's
            // Subsystem is 14.
            string xboxBuild = Module(1, "x.obj", "language=\"C\" compilerVersion=\"16.0.20000.0\" frontEndVersion=\"16.0.20000.0\"");
            Run(new CompilerVersionCheck(), xboxBuild, CheckResult.Failure);
            Assert.Equal(CheckResult.Success, CheckRun.Run(new CompilerVersionCheck(), new TestImage { Subsystem = 14 }.WithDebugInfo(xboxBuild), out info));
        }

        [Fact]
        public void CompilerWarningsCheckFailsALowLevelAndADisabledRequiredWarning()
        {
            // Module 1 fails on warning level 2. Module 2 is at level 4 but disables 4996, which
            // is reported while 4710 is not. Module 3 at level 3, disabling only 4710, passes.
            // Module 4 comes from another compiler and is not judged, even at level 1.
            string report = Run(new CompilerWarningsCheck(),
                Module(1, "low&amp;.obj", "language=\"C\" " + Msc + " warningLevel=\"2\"") +
                Module(2, "quiet.obj", "language=\"CXX\" " + Msc + " warningLevel=\"4\" disabledWarnings=\"4996 4710\"") +
                Module(3, "ok.obj", "language=\"C\" " + Msc + " warningLevel=\"3\" disabledWarnings=\"4710\"") +
                Module(4, "other.obj", "language=\"C\" compiler=\"Other\" warningLevel=\"1\""), CheckResult.Failure);
            // The info key is the failure text, and its value lists each failing module on its own
            // line with the reason.
            Assert.Equal("One or more modules were not compiled with a high enough warning level (fix with /W3 or /W4 compiler option)=low&amp;.obj[effective warning level: 2 (should be 3 or 4)]\nquiet.obj [Explicitly disabled warnings:4996;] \n", report);
        }

        [Fact]
        public void CompilerWarningsCheckNamesModulesItCannotJudge()
        {
            // A module from that compiler without a warningLevel can't be judged; this gives
            // PluginError, and the module is named.
            string report = Run(new CompilerWarningsCheck(), Module(1, "fixup.obj", "language=\"C\" " + Msc), CheckResult.PluginError);
            Assert.Equal("Information=One or more VC++ modules doesn't have information in the debug database about its compilation\nfixup.obj\n", report);

            // Of the two Import modules, only the one whose contrib entry marks it executable is
            // named at the end of the report.
            report = Run(new CompilerWarningsCheck(), Module(1, "imp.obj", "language=\"Import\"") + Module(2, "data.obj", "language=\"Import\"") +
                "<contrib module=\"1\" executable=\"true\"/><contrib module=\"2\" executable=\"false\"/>", CheckResult.PluginError);
            Assert.EndsWith("please email: <<BINSCOPE TEAM EMAIL>>\nimp.obj\n", report);
        }

        [Fact]
        public void FunctionPointersCheckFailsPointersAfterABuffer()
        {
            // Segment 3 is writable. The array buf at rva 0x3010 is followed in the same section
            // by two function pointers, at 0x3020 and 0x3030.
            string report = Run(new FunctionPointersCheck(),
                "<segment number=\"3\" writable=\"true\"/>" +
                "<variable name=\"buf\" type=\"array\" of=\"base\" location=\"static\" section=\"3\" offset=\"16\" rva=\"0x3010\"/>" +
                "<variable name=\"onDone\" type=\"pointer\" of=\"function\" location=\"static\" section=\"3\" offset=\"32\" rva=\"0x3020\"/>" +
                "<variable name=\"onError\" type=\"pointer\" of=\"function\" location=\"static\" section=\"3\" offset=\"48\" rva=\"0x3030\"/>", CheckResult.Fail);
            // Each pointer gets its own entry, keyed "Function pointer: " with 0 and 1, and naming
            // the pointer and then the buffer before it.
            Assert.Equal("Function pointer: 0|Function pointer: 1=" +
                "One or more executable sections contain function pointersonDoneCould this be a potential overrun?\nbuf\n|" +
                "One or more executable sections contain function pointersonErrorCould this be a potential overrun?\nbuf\n", report);
        }

        [Fact]
        public void FunctionPointersCheckBranches()
        {
            string segments = "<segment number=\"2\" writable=\"false\"/><segment number=\"3\" writable=\"true\"/>";
            string buffer = "<variable name=\"buf\" type=\"array\" of=\"base\" location=\"static\" section=\"3\" rva=\"0x3010\"/>";
            // All three pointers are ignored, so the check passes with "No function pointers".
            // __dyn_tls_init_callback is excluded by name, ro sits in non-writable segment 2, and
            // local is RegRel rather than static.
            Assert.Equal("Information=No function pointers", Run(new FunctionPointersCheck(), segments + buffer +
                "<variable name=\"__dyn_tls_init_callback\" type=\"pointer\" of=\"function\" location=\"static\" section=\"3\" rva=\"0x3020\"/>" +
                "<variable name=\"ro\" type=\"pointer\" of=\"function\" location=\"static\" section=\"2\" rva=\"0x2020\"/>" +
                "<variable name=\"local\" type=\"pointer\" of=\"function\" location=\"RegRel\" section=\"3\" rva=\"0x3030\"/>", CheckResult.Pass));
            string pointer = "<variable name=\"first\" type=\"pointer\" of=\"function\" location=\"static\" section=\"3\" rva=\"0x3000\"/>";
            // A pointer with no array in the description passes, with this information text.
            Assert.Equal("Information=Image has static arrays on the stack", Run(new FunctionPointersCheck(), segments + pointer, CheckResult.Pass));
            // The pointer at 0x3000 lies below the buffer at 0x3010, so nothing is reported and
            // info stays empty.
            Assert.Equal("=", Run(new FunctionPointersCheck(), segments + pointer + buffer, CheckResult.Pass));
        }

        [Fact]
        public void GSCheckFailsAModuleWithoutGS()
        {
            // Only module 1, with securityChecks false, fails. Module 2 has the checks on, module
            // 3 has no functions, and Masm module 4, without a contrib entry, is not judged.
            string report = Run(new GSCheck(),
                Module(1, "nogs&lt;1&gt;.obj", "language=\"C\" " + Msc + " securityChecks=\"false\"") +
                Module(2, "gs.obj", "language=\"CXX\" " + Msc + " securityChecks=\"true\"") +
                Module(3, "empty.obj", "language=\"C\" " + Msc, "") +
                Module(4, "asm.obj", "language=\"Masm\""), CheckResult.Fail);
            Assert.StartsWith("One or more VC++ modules was not compiled with /GS", report);
            Assert.EndsWith("DLL=nogs&lt;1&gt;.obj\n", report);

            // A Masm module that contributes executable code can't be verified and is named in the
            // report.
            report = Run(new GSCheck(), Module(1, "asm.obj", "language=\"Masm\"") + "<contrib module=\"1\" executable=\"true\"/>", CheckResult.UnableToVerify);
            Assert.EndsWith("\nasm.obj\n", report);
        }

        [Fact]
        public void GSFriendlyInitCheckFailsACheckWithoutInit()
        {
            // __security_check_cookie without GsDriverEntry beside it fails.
            Run(new GSFriendlyInitCheck(), Module(1, "a.obj", "language=\"C\"", "<function name=\"__security_check_cookie\"/>"), CheckResult.Fail);
        }

        [Fact]
        public void GSFriendlyInitCheckBranches()
        {
            // With GsDriverEntry present as well, the check passes.
            Run(new GSFriendlyInitCheck(), Module(1, "a.obj", "language=\"C\"", "<function name=\"__security_check_cookie\"/><function name=\"GsDriverEntry\"/>"), CheckResult.Pass);
            // With neither function present, the check passes with an information note.
            Assert.StartsWith("Information=Load config directory for the image does not support checks",
                Run(new GSFriendlyInitCheck(), Module(1, "a.obj", "language=\"C\""), CheckResult.Pass));
            // With no modules and only a non-executable contrib, the check passes and notes there
            // is no executable code.
            Assert.Equal("Information=Image contains no executable code (information only)",
                Run(new GSFriendlyInitCheck(), "<contrib module=\"1\" executable=\"false\"/>", CheckResult.Pass));
            // An executable contrib with no modules fails, with an empty info.
            Assert.Equal("=", Run(new GSFriendlyInitCheck(), "<contrib module=\"1\" executable=\"true\"/>", CheckResult.Fail));
        }

        [Fact]
        public void GSFunctionOptimizeCheckNamesEachUnorderedFunction()
        {
            // Functions f and g have securityChecks and noStackOrdering, so they are reported. v
            // has a ... parameter in its undecorated name, and a, n and m are marked alloca, naked
            // and managed; all four are excluded. o lacks noStackOrdering.
            string report = Run(new GSFunctionOptimizeCheck(), Module(1, "a.obj", "language=\"C\"",
                "<function name=\"f\" undecoratedName=\"void f(int)\" securityChecks=\"true\" noStackOrdering=\"true\"/>" +
                "<function name=\"g\" securityChecks=\"true\" noStackOrdering=\"true\"/>" +
                "<function name=\"v\" undecoratedName=\"void v(int,...)\" securityChecks=\"true\" noStackOrdering=\"true\"/>" +
                "<function name=\"a\" securityChecks=\"true\" noStackOrdering=\"true\" alloca=\"true\"/>" +
                "<function name=\"n\" securityChecks=\"true\" noStackOrdering=\"true\" naked=\"true\"/>" +
                "<function name=\"m\" securityChecks=\"true\" noStackOrdering=\"true\" managed=\"true\"/>" +
                "<function name=\"o\" securityChecks=\"true\"/>"), CheckResult.Fail);
            string key = "One or more modules were compiled without function level optimization turned on (fix with /Ox, /O2 or /Og) (SDL required) ";
            string note = "Image doesn't specify \"/GS\" which compiles a buffer check to detect stack overwrites";
            // Entries are keyed by the failure text plus a count that starts at 1. Each value is
            // the undecorated name when one is given, otherwise the plain name (g), followed by
            // the note.
            Assert.Equal(key + "1|" + key + "2=void f(int)" + note + "|g" + note, report);
        }

        [Fact]
        public void GSFunctionSafeBuffersCheckNamesEachSafeBuffersFunction()
        {
            // f and g are reported; m is managed and h lacks safeBuffers, so neither of them is.
            string report = Run(new GSFunctionSafeBuffersCheck(), Module(1, "a.obj", "language=\"C\"",
                "<function name=\"f\" undecoratedName=\"f&lt;int&gt;\" safeBuffers=\"true\"/>" +
                "<function name=\"g\" undecoratedName=\"g\" safeBuffers=\"true\"/>" +
                "<function name=\"m\" undecoratedName=\"m\" safeBuffers=\"true\" managed=\"true\"/>" +
                "<function name=\"h\" undecoratedName=\"h\"/>"), CheckResult.Fail);
            string key = "Image contains compiled code that is not marked as \"Safe Buffers\" ";
            // Keys count from 1, and each value is the undecorated name, still escaped, followed
            // by "Safe buffers".
            Assert.Equal(key + "1|" + key + "2=f&lt;int&gt;Safe buffers|gSafe buffers", report);
        }

        [Fact]
        public void RSA32CheckFailsALinkedRsa32Library()
        {
            // Two modules naming rsa32.lib, in different case and path, still give a single
            // information entry.
            Assert.Equal("Information=RSA with a strength of < 2048 bits detected (fail)", Run(new RSA32Check(),
                Module(1, "a.obj", "lib=\"C:\\sdk\\RSA32.LIB\" language=\"C\"") + Module(2, "b.obj", "lib=\"c:\\sdk\\rsa32.lib\" language=\"C\""), CheckResult.Fail));
            Run(new RSA32Check(), Module(1, "a.obj", "language=\"C\""), CheckResult.Pass);
            // A lib named RSA32k.lib fails too, so the match is not limited to the exact file name
            // rsa32.lib.
            Run(new RSA32Check(), Module(1, "a.obj", "language=\"C\"") + Module(2, "b.obj", "lib=\"lib/RSA32k.lib\" language=\"C\""), CheckResult.Fail);
        }
    }
}
