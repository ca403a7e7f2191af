/*
 * Checks that Logger writes a data-contract object as the same XML whichever target it writes to.
 * A fuzzing check is logged to a memory stream, to a file in a folder not yet made, and to a
 * string. The results are compared, then single members are read out. Other tests cover an unset
 * required member, WriteSection driven by an assembly-qualified type name, and raw tag and entry
 * writing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.MSEC.DataContract;
using Microsoft.MSEC.ZenLib;
using Xunit;

namespace Security.Tests.Red
{
#pragma warning disable CS0618 // WriteEntry, OpenTag and CloseTag are obsolete but still offered.
    public class LoggerTests
    {
        /// <summary>
        /// Sets the members the tests read or clear: DebugEventInfo is required, and Iteration 4,
        /// the two repro files and User are checked in the written XML.
        /// </summary>
        static FileFuzzingCheck FuzzingCheck()
        {
            return new FileFuzzingCheck
            {
                IssueClass = "Crash", IssueType = "av", Key = "parser", DebugEventInfo = new DebugEventInfo(),
                Detail = new FileFuzzingCheckDetail { Iteration = 4, ReproFiles = new List<string> { "r1", "r2" }, BreakpointCategory = BreakpointCategory.User }
            };
        }

        [Fact]
        public void ACheckIsWrittenAlikeToAStreamAFileAndAString()
        {
            FileFuzzingCheck check = FuzzingCheck();
            MemoryStream stream = new MemoryStream();
            Logger.Log(check, stream);
            // The sub folder does not exist yet, so reading the file below works only if the
            // FileInfo overload creates it.
            string file = Path.Combine(TestFiles.NewDirectory(), "sub", "check.xml");
            Logger.Log(check, new FileInfo(file));
            string text = Logger.GetLog(check);

            string written = Encoding.UTF8.GetString(stream.ToArray());
            Assert.Equal(written, File.ReadAllText(file));
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?><item>", text);
            // Parsing both sides and reformatting drops the declaration and any layout
            // differences, so only the element trees are compared.
            Assert.Equal(XElement.Parse(written).ToString(), XDocument.Parse(text).Root.ToString());
            XElement detail = XElement.Parse(written).Element("detail");
            Assert.Equal("4", detail.Element("iteration").Value);
            // Besides the reproFiles list, whose entries are String elements, a single reproFile
            // element carries the first entry.
            Assert.Equal("r1", detail.Element("reproFile").Value);
            Assert.Equal(new[] { "r1", "r2" }, detail.Element("reproFiles").Elements("String").Select(e => e.Value));
            Assert.Equal("User", detail.Element("breakpointCategory").Value);
            // Cast from a plain number, the category is written as the digits 9 rather than as a
            // name like User above.
            check.Detail.BreakpointCategory = (BreakpointCategory)9;
            Assert.Equal("9", XDocument.Parse(Logger.GetLog(check)).Root.Element("detail").Element("breakpointCategory").Value);
            Assert.Equal("FileFuzzingCheck", XElement.Parse(written).Element("type").Value);
        }

        [Fact]
        public void ARequiredMemberLeftNullIsRefused()
        {
            FileFuzzingCheck check = FuzzingCheck();
            check.DebugEventInfo = null;
            ApplicationException refused = Assert.Throws<ApplicationException>(() => Logger.GetLog(check));
            Assert.Equal("Required field DebugEventInfo is not set", refused.Message);
        }

        [Fact]
        public void WriteSectionWritesTheNamedContractAndRefusesOneWithoutItsRequiredMembers()
        {
            string genericLog = typeof(GenericLog).AssemblyQualifiedName;
            MemoryStream stream = new MemoryStream();
            // Entries are written in the given order inside an item element, with no XML
            // declaration in front.
            Logger.WriteSection(stream, genericLog, new DictionaryEntry("message", "hi"), new DictionaryEntry("type", "GenericLog"), new DictionaryEntry("logTime", "2020-01-01"));
            Assert.Equal("<item><message>hi</message><type>GenericLog</type><logTime>2020-01-01</logTime></item>", Encoding.UTF8.GetString(stream.ToArray()));

            // Only message is given, so GenericLog's other required members are missing and the
            // call throws.
            ApplicationException refused = Assert.Throws<ApplicationException>(() => Logger.WriteSection(new MemoryStream(), genericLog, new DictionaryEntry("message", "hi")));
            Assert.Equal("Missing complusory property", refused.Message);
            // A type with no data contract is refused too, even with no entries passed.
            Assert.Throws<ApplicationException>(() => Logger.WriteSection(new MemoryStream(), typeof(LoggerTests).AssemblyQualifiedName));
        }

        [Fact]
        public void EntriesAndTagsAreWrittenAsGiven()
        {
            MemoryStream stream = new MemoryStream();
            Logger.OpenTag("RED", stream);
            Logger.WriteEntry("version", "1.0", stream);
            Logger.CloseTag("RED", stream);
            // Tags and entries come out verbatim, with no declaration or item wrapper added.
            Assert.Equal("<RED><version>1.0</version></RED>", Encoding.UTF8.GetString(stream.ToArray()));
        }
    }
#pragma warning restore CS0618
}
