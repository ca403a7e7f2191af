/*
 * Runs checks against test images in the order the host uses: each helper writes the image to a
 * fresh directory and builds a BinaryInfo from the written path. A fresh directory per call means
 * the fixed file name app.exe never collides between runs. Run asserts that Initialize and
 * CanCheck both succeed before it calls Execute, while Applies only returns what CanCheck says.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.MSEC.BinScope.Plugins;
using Xunit;

namespace Security.Tests.Checks
{
    /// <summary>
    /// Runs a check the way the host does: BinaryInfo from the file, Initialize, CanCheck, Execute.
    /// </summary>
    static class CheckRun
    {
        /// <summary>
        /// Writes a sidecar file named after the image plus .debuginfo.xml, with the description
        /// wrapped in a debugInfo element. Without this file the debug-information checks report
        /// UnableToVerify, as DebugInfoChecksTests shows.
        /// </summary>
        public static string WithDebugInfo(this TestImage image, string description)
        {
            string path = image.Write(TestFiles.NewDirectory());
            File.WriteAllText(path + ".debuginfo.xml", "<debugInfo>" + description + "</debugInfo>");
            return path;
        }

        /// <summary>
        /// Initializes with null settings and returns CanCheck without asserting, so it can show
        /// that a check refuses an image.
        /// </summary>
        public static bool Applies(ICheck check, TestImage image)
        {
            check.Initialize(null);
            return check.CanCheck(new BinaryInfo(image.Write(TestFiles.NewDirectory())));
        }

        public static CheckResult Run(ICheck check, TestImage image, out Dictionary<string, object> info)
        {
            return Run(check, image.Write(TestFiles.NewDirectory()), out info);
        }

        /// <summary>
        /// The settings go to Initialize as given, and null means none. Because CanCheck is
        /// asserted, use Run only for images the check accepts.
        /// </summary>
        public static CheckResult Run(ICheck check, string path, out Dictionary<string, object> info, Dictionary<string, string> settings = null)
        {
            Assert.True(check.Initialize(settings));
            BinaryInfo item = new BinaryInfo(path);
            Assert.True(check.CanCheck(item));
            return check.Execute(item, out info);
        }
    }
}
