/*
 * Writes one item of each report family through LogHelper into a file, reads it back with
 * Reader.GetRed, and checks that each item keeps its class and members. LogHelper keeps the open
 * log between static calls, so the calls come in order: Create, run settings, OpenItems, each
 * item, CloseItems, summaries, Close. Some values the test never sets, such as FileRegistration's
 * severity and the NX title, come back filled in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.MSEC.DataContract;
using Microsoft.MSEC.Serialization;
using Microsoft.MSEC.ZenLib;
using Xunit;

namespace Security.Tests.Red
{
    public class ReportTypesTests
    {
        /// <summary>
        /// Carries the exception code only in extension data, which the round trip keeps under the
        /// same name.
        /// </summary>
        static DebugEventInfo Event(string code)
        {
            DebugEventInfo info = new DebugEventInfo();
            info.ExtensionData = new ExtensionDataObject();
            info.ExtensionData.dictionary.Add("exceptionCode", code);
            return info;
        }

        [Fact]
        public void EachFamilyOf003IsWrittenAndReadBackAsItsOwnType()
        {
            string dir = TestFiles.NewDirectory();
            XRayFormattedCheck formatted = new XRayFormattedCheck
            {
                IssueClass = "Vulnerable Folder", IssueType = "file_folder_tampering", Key = "c:\\app",
                Title = "t", Description = "d", Details = "x", Action = "a", Severity = IssueSeverity.Required,
                TargetToAttackSurface = new XRayFileOrFolder("c:\\app", "D:(A;;GA;;;WD)")
            };
            // Only Key and Action are set; severity and category are checked after reading.
            FileRegistration entryPoint = new FileRegistration { Key = ".foo", Action = "review" };
            SoapScumCheck soap = new SoapScumCheck
            {
                IssueClass = "c", IssueType = "soap", Key = "k1", DebugEventInfo = Event("c0000005"),
                Detail = new SoapScumCheckDetail { Iteration = 7, Operation = "op", Timeout = true }
            };
            RpcCheck rpc = new RpcCheck
            {
                IssueClass = "c", IssueType = "rpc", Key = "k2", DebugEventInfo = Event("80000003"),
                RpcCheckDetail = new RpcCheckDetail { Iteration = 9 }
            };
            FileFuzzingCheck file = new FileFuzzingCheck
            {
                IssueClass = "c", IssueType = "file", Key = "k3", DebugEventInfo = Event("c0000409"),
                Detail = new FileFuzzingCheckDetail
                {
                    Iteration = 3, Seed = 11, TemplateFiles = new List<string> { "a.bin", "b.bin" },
                    BreakpointCategory = BreakpointCategory.Perimeter
                }
            };
            // The process name given here is used to build the title checked below.
            ProcessWithNXDisabled nx = new ProcessWithNXDisabled("svc.exe") { Key = "svc.exe", Result = "FAIL", Details = "NXPageEnabled: NO" };
            // The template's path lives only in extension data.
            TemplateFile template = new TemplateFile { ExtensionData = new ExtensionDataObject() };
            template.ExtensionData.dictionary.Add("path", "a.bin");
            FileFuzzingSummaries summaries = new FileFuzzingSummaries { Generation = true, LogFilename = "run.log" };
            summaries.Templates.Add(template);

            // Returns the path that Reader.GetRed later opens.
            string path = LogHelper.Create("report", dir, false);
            LogHelper.Serialize(new RunSettings { ToolName = "report", ToolVersion = "1.0" });
            LogHelper.OpenItems();
            foreach (Item item in new Item[] { formatted, entryPoint, soap, rpc, file, nx })
            {
                LogHelper.Serialize(item);
            }
            LogHelper.CloseItems();
            // Summaries follow the closed items section and come back as red.Summaries.
            LogHelper.Serialize(summaries);
            LogHelper.Close();

            RED red = Reader.GetRed(path);

            // All six items come back, in the order written.
            Assert.Equal(6, red.Items.Count);
            XRayFormattedCheck formattedBack = Assert.IsType<XRayFormattedCheck>(red.Items[0]);
            Assert.Equal(formatted, formattedBack);
            Assert.Equal(IssueSeverity.Required, formattedBack.Severity);
            Assert.Equal("x", formattedBack.Details);
            // Read back, the file-or-folder target equals a plain Target with category File and
            // the same key.
            Assert.Equal(new Target { Category = "File", Key = "c:\\app" }, formattedBack.TargetToAttackSurface);

            FileRegistration entryPointBack = Assert.IsType<FileRegistration>(red.Items[1]);
            Assert.Equal(AttackSurfaceCategory.External, entryPointBack.GetCategoryEnum());
            Assert.Equal(".foo", entryPointBack.Key);
            // Severity 2 and category External were never set above.
            Assert.Equal(2, entryPointBack.Severity);
            Assert.Equal("review", entryPointBack.Action);

            SoapScumCheck soapBack = Assert.IsType<SoapScumCheck>(red.Items[2]);
            Assert.Equal(7, soapBack.Detail.Iteration);
            Assert.Equal("op", soapBack.Detail.Operation);
            Assert.True(soapBack.Detail.Timeout);
            // Each check's exception code reads back from extension data.
            Assert.Equal("c0000005", soapBack.DebugEventInfo.ExtensionData.dictionary["exceptionCode"]);

            RpcCheck rpcBack = Assert.IsType<RpcCheck>(red.Items[3]);
            // Iteration is unsigned here, hence 9u.
            Assert.Equal(9u, rpcBack.RpcCheckDetail.Iteration);
            Assert.Equal("80000003", rpcBack.DebugEventInfo.ExtensionData.dictionary["exceptionCode"]);

            FileFuzzingCheck fileBack = Assert.IsType<FileFuzzingCheck>(red.Items[4]);
            Assert.Equal(3, fileBack.Detail.Iteration);
            Assert.Equal(11, fileBack.Detail.Seed);
            Assert.Equal(new[] { "a.bin", "b.bin" }, fileBack.Detail.TemplateFiles);
            Assert.Equal(BreakpointCategory.Perimeter, fileBack.Detail.BreakpointCategory);
            Assert.Equal("c0000409", fileBack.DebugEventInfo.ExtensionData.dictionary["exceptionCode"]);

            ProcessWithNXDisabled nxBack = Assert.IsType<ProcessWithNXDisabled>(red.Items[5]);
            Assert.Equal("svc.exe has the NX setting disabled.", nxBack.Title);
            Assert.Equal("svc.exe", nxBack.Key);
            Assert.Equal("NXPageEnabled: NO", nxBack.Details);

            FileFuzzingSummaries summariesBack = Assert.IsType<FileFuzzingSummaries>(red.Summaries);
            Assert.True(summariesBack.Generation);
            Assert.Equal("run.log", summariesBack.LogFilename);
            // Templates holds one entry, its path kept in extension data.
            Assert.Equal("a.bin", Assert.Single(summariesBack.Templates).ExtensionData.dictionary["path"]);
        }
    }
}
