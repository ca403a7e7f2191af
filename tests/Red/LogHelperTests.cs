/*
 * Tests the static LogHelper, which holds one open log for the whole process, by writing logs and
 * reading them back with Reader.GetRed or as raw text. Each test follows the same order: Create,
 * optional RunSettings, OpenItems, the items, CloseItems and Close.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.MSEC.DataContract;
using Microsoft.MSEC.ZenLib;
using Xunit;

namespace Security.Tests.Red
{
    public class LogHelperTests
    {
        [Fact]
        public void ToolLogHoldsSettingsItemsTracedPrintAndSummaries()
        {
            string dir = TestFiles.NewDirectory();
            // The third argument turns tracing on. The file is named from the tool name and the
            // machine name, inside the given directory.
            string path = LogHelper.Create("scan", dir, true);
            LogHelper.Serialize(new RunSettings { ToolName = "scan", ToolVersion = "2.0" });
            LogHelper.OpenItems();
            LogHelper.Serialize(new Check { IssueClass = "Binary", IssueType = "nx", Key = "a.exe" });
            LogHelper.Print("found {0}", 1);
            LogHelper.CloseItems();
            LogHelper.Serialize(new Summaries());
            LogHelper.Close();

            Assert.Equal(dir, Path.GetDirectoryName(path));
            Assert.StartsWith("scan-" + Environment.MachineName + "-", Path.GetFileName(path));
            RED red = Reader.GetRed(path);
            Assert.Equal("scan", red.RunSettings.ToolName);
            Assert.Equal("2.0", red.RunSettings.ToolVersion);
            // MachineName was never set on the RunSettings, yet it is read back, so the log fills
            // it in.
            Assert.Equal(Environment.MachineName, red.RunSettings.MachineName);
            Assert.Equal(2, red.Items.Count);
            Assert.Equal("a.exe", Assert.IsType<Check>(red.Items[0]).Key);
            // Print formats its arguments, and the text becomes a GenericLog item after the Check,
            // in the order written.
            Assert.Equal("found 1", Assert.IsType<GenericLog>(red.Items[1]).Message);
        }

        [Fact]
        public void ASecondLogInTheSameSecondGetsANumberedName()
        {
            string dir = TestFiles.NewDirectory();
            DateTime now = DateTime.UtcNow;
            // Names for now and the next two seconds are taken, so Create finds its stamp taken
            // even if the clock ticks over first. It then adds -1 instead of overwriting.
            for (int second = 0; second < 3; second++)
            {
                File.WriteAllText(Path.Combine(dir, "scan-" + Environment.MachineName + "-" + now.AddSeconds(second).ToString("yy_MM_dd_HH_mm_ss", CultureInfo.InvariantCulture) + ".xml"), "taken");
            }

            string path = LogHelper.Create("scan", dir, false);
            LogHelper.Close();

            Assert.EndsWith("-1.xml", path);
            // Three placeholders plus the new log, so nothing was replaced.
            Assert.Equal(4, Directory.GetFiles(dir).Length);
        }

        [Fact]
        public void AFileLogStartsWithTheStylesheetAndClosesItsOpenItems()
        {
            string path = Path.Combine(TestFiles.NewDirectory(), "log.xml");
            // The stylesheet is applied when the log is created. It is reset in finally to keep it
            // out of later logs such as next.xml.
            LogHelper.SetXSLT("red.xsl");
            try
            {
                LogHelper.Create(path);
            }
            finally
            {
                LogHelper.SetXSLT(null);
            }
            LogHelper.OpenItems();
            // Two OpenItems still produce a single items element, which Close ends. The Check
            // serialized after Close doesn't reach the file.
            LogHelper.OpenItems();
            LogHelper.Close();
            LogHelper.Serialize(new Check { IssueClass = "c", IssueType = "t", Key = "late" });

            string text = File.ReadAllText(path);
            Assert.Equal("<?xml-stylesheet type=\"text/xsl\" href=\"red.xsl\"?>" + Environment.NewLine + "<RED><version>1.1.0.0000</version><items></items></RED>", text);

            string next = Path.Combine(Path.GetDirectoryName(path), "next.xml");
            LogHelper.Create(next);
            LogHelper.OpenItems();
            LogHelper.Close();
            Assert.Equal("<RED><version>1.1.0.0000</version><items></items></RED>", File.ReadAllText(next));
        }

        [Fact]
        public void PrintErrorAndTraceReachTheLogOnlyWithTracingAndItemsOpen()
        {
            string dir = TestFiles.NewDirectory();
            string traced = LogHelper.Create("traced", dir, true);
            LogHelper.Serialize(new RunSettings { ToolVersion = "1" });
            // Lines printed before OpenItems or after CloseItems are dropped, as is Print(false,
            // ...). Error becomes a GenericLog, and Trace an item of type Tracing with its message
            // in the extension data.
            LogHelper.Print("before items");
            LogHelper.OpenItems();
            LogHelper.Print("printed");
            LogHelper.Print(false, "not traceable");
            LogHelper.Error("error {0}", 2);
            LogHelper.Trace("traced {0}", 3);
            LogHelper.CloseItems();
            LogHelper.Print("after items");
            LogHelper.Close();

            // With tracing off, Print, Error and Trace write nothing. With no RunSettings
            // serialized, only the version and an empty items element remain.
            string untraced = LogHelper.Create("untraced", dir, false);
            LogHelper.OpenItems();
            LogHelper.Print("printed");
            LogHelper.Error("error");
            LogHelper.Trace("traced");
            LogHelper.Close();

            RED red = Reader.GetRed(traced);
            Assert.Equal(new[] { "printed", "error 2" }, red.Items.OfType<GenericLog>().Select(log => log.Message));
            Item trace = red.Items[2];
            Assert.Equal("Tracing", trace.Type);
            Assert.Equal("traced 3", trace.ExtensionData.dictionary["message"]);
            Assert.Equal(3, red.Items.Count);
            Assert.Equal("<RED><version>1.1.0.0000</version><items></items></RED>", File.ReadAllText(untraced));
        }
    }
}
