using System;
using System.IO;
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
            Assert.Equal(Environment.MachineName, red.RunSettings.MachineName);
            Assert.Equal(2, red.Items.Count);
            Assert.Equal("a.exe", Assert.IsType<Check>(red.Items[0]).Key);
            Assert.Equal("found 1", Assert.IsType<GenericLog>(red.Items[1]).Message);
        }
    }
}
