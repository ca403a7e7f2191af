/*
 * Runs the command-line CheckRunner in process and compares what it prints. Output swaps
 * Console.Out for a StringWriter and asserts an exit code of 0. It restores the real writer in
 * finally, so a failed assertion does not leave the console redirected for later tests.
 */
using System;
using System.IO;
using Xunit;

namespace Security.Tests.Checks
{
    public class CheckRunnerTests
    {
        static string Output(params string[] args)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Assert.Equal(0, CheckRunner.Program.Main(args));
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void RunsTheDefaultChecksOrTheNamedOnesWithTheirSettings()
        {
            string path = new TestImage { DllCharacteristics = 0x140 }.WithDebugInfo(
                "<module id=\"1\" name=\"a.obj\" lib=\"mylib.lib\" language=\"C\" compilerVersion=\"15.0.0.0\" frontEndVersion=\"15.0.0.0\"/>");

            string defaults = Output(path);
            Assert.Contains("  NXCOMPAT check: Success\n    Information: Image supports \"NXCOMPAT\" (required)\n", defaults);
            Assert.Contains("  Compiler version check: Failure\n", defaults);
            // With no options the default set runs, and it leaves out the function pointers check.
            Assert.DoesNotContain("Function Pointers Check", defaults);

            string named = Output("--check", "CompilerVersionCheck", "--check", "FourGbCheck", "--setting", "CompilerVersionCheck:mylib.lib,c=15.0.0.0", path);
            Assert.Equal(path + "\n  Compiler version check: Success\n  >4GB Base Address check: does not apply\n", named);

            TextWriter console = Console.Error;
            StringWriter error = new StringWriter();
            Console.SetError(error);
            // An unparsable version in a setting makes Main return 1 and write the initialization
            // error to standard error.
            int exitCode = CheckRunner.Program.Main(new[] { "--check", "CompilerVersionCheck", "--setting", "CompilerVersionCheck:rsa32.lib,c=not-a-version", path });
            Console.SetError(console);
            Assert.Equal("1 CompilerVersionCheck did not initialize: Unable to parse the lib version allow-list: Version string portion was too short or too long. (Parameter 'input')\n", exitCode + " " + error);
        }
    }
}
