/*
 * Checks that Reader turns RED XML from a file path, a string or a cloneable stream into RED
 * objects with typed items. WrittenRed builds a small document with Logger, and each test reads it
 * back, some after editing the text first. Other tests cover unknown elements kept for rewriting,
 * refusal messages, the static RED.Mode, type names that match no item class, and reading a single
 * item.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Microsoft.MSEC.DataContract;
using Microsoft.MSEC.Serialization;
using Microsoft.MSEC.ZenLib;
using Xunit;

namespace Security.Tests.Red
{
    /// <summary>
    /// An item a program defines, kept as one instance per key while a file is read.
    /// </summary>
    [DataContract(Name = "item", IsReference = true)]
    public class KeyedItem : Item
    {
        /// <summary>
        /// IsKey makes Id the key under which one instance is kept per key during a read.
        /// </summary>
        [DataMember(Name = "id", IsKey = true)]
        public string Id { get; set; }

        [DataMember(Name = "note")]
        public string Note { get; set; }
    }

    public class ReaderTests
    {
        /// <summary>
        /// GetRedFromStream reads a clone of the stream for each pass.
        /// </summary>
        class CloneableStream : MemoryStream, ICloneable
        {
            public CloneableStream(byte[] bytes) : base(bytes) { }

            /// <summary>
            /// ToArray copies the bytes, so each clone starts at position 0 however far the
            /// original has been read.
            /// </summary>
            public object Clone()
            {
                return new CloneableStream(ToArray());
            }
        }

        /// <summary>
        /// Builds a RED holding a Check with BugID 12 and an admin account, and returns it as XML
        /// text.
        /// </summary>
        static string WrittenRed()
        {
            RED red = new RED();
            red.RunSettings.ToolName = "reader";
            red.RunSettings.ToolVersion = "3";
            red.Items.Add(new Check { IssueClass = "c", IssueType = "t", Key = "k", BugID = 12 });
            red.Items.Add(new XRayAdminAccount("admin", "S-1-5-32-544", "login"));
            return Logger.GetLog(red);
        }

        [Fact]
        public void AFileAStringAndAStreamGiveTheSameRed()
        {
            string xml = WrittenRed();
            string path = Path.Combine(TestFiles.NewDirectory(), "red.xml");
            File.WriteAllText(path, xml);

            foreach (RED red in new[] { Reader.GetRed(path), Reader.GetRedFromXml(xml), Reader.GetRedFromStream(new CloneableStream(Encoding.UTF8.GetBytes(xml))) })
            {
                Assert.Equal("reader", red.RunSettings.ToolName);
                Assert.Equal(12, Assert.IsType<Check>(red.Items[0]).BugID);
                XRayAdminAccount account = Assert.IsType<XRayAdminAccount>(red.Items[1]);
                Assert.Equal("S-1-5-32-544", account.Key);
                Assert.Equal("admin", account.Name);
                // RED.Mode is static and shared by every test; each read must leave it at Write.
                Assert.Equal(REDMode.Write, RED.Mode);
            }
        }

        [Fact]
        public void AnUnknownElementIsKeptAndWrittenOutAgain()
        {
            // Inserts an element that Check does not declare, just before its issueClass.
            string xml = WrittenRed().Replace("<issueClass>", "<addedLater>v2</addedLater><issueClass>");

            Check check = Assert.IsType<Check>(Reader.GetRedFromXml(xml).Items[0]);

            Assert.Equal("v2", check.ExtensionData.dictionary["addedLater"]);
            // The kept value is written back inside a CDATA section.
            Assert.Contains("<addedLater><![CDATA[v2]]></addedLater>", Logger.GetLog(check));
        }

        [Fact]
        public void AFileThatIsNotARedIsRefused()
        {
            string dir = TestFiles.NewDirectory();
            File.WriteAllText(Path.Combine(dir, "other.xml"), "<report><items/></report>");
            File.WriteAllText(Path.Combine(dir, "text.xml"), "not xml");

            // The messages end with the file name and tell a document that is not RED apart from
            // text that is not XML at all.
            Assert.EndsWith("other.xml is not in RED format", Assert.Throws<ApplicationException>(() => Reader.GetRed(Path.Combine(dir, "other.xml"))).Message);
            Assert.EndsWith("text.xml is not in xml format", Assert.Throws<ApplicationException>(() => Reader.GetRed(Path.Combine(dir, "text.xml"))).Message);
            Assert.Equal(REDMode.Write, RED.Mode);
        }

        [Fact]
        public void AnItemIsTypedOnlyAsAnItemAndAReferenceItemFromItsOwnFile()
        {
            // RED is no item class, so the item falls back to plain Item while Type keeps the
            // written text.
            Item mislabeled = Reader.GetRedFromXml(WrittenRed().Replace("<type>Check</type>", "<type>RED</type>")).Items[0];
            Assert.Equal(typeof(Item), mislabeled.GetType());
            Assert.Equal("RED", mislabeled.Type);

            // Each document is read on its own with the same key k, and each read returns its own
            // note, so keyed instances do not carry over between files.
            foreach (string note in new[] { "first", "second" })
            {
                RED red = new RED();
                red.RunSettings.ToolVersion = "1";
                red.Items.Add(new KeyedItem { Id = "k", Note = note });
                Assert.Equal(note, Assert.IsType<KeyedItem>(Reader.GetRedFromXml(Logger.GetLog(red)).Items[0]).Note);
            }
        }

        [Fact]
        public void GetItemReadsOneItemAsItsType()
        {
            RpcCheck rpc = new RpcCheck { IssueClass = "c", IssueType = "rpc", Key = "k", RpcCheckDetail = new RpcCheckDetail { Iteration = 8 } };
            using (XmlReader reader = XmlReader.Create(new StringReader(Logger.GetLog(rpc))))
            {
                // Moves past the declaration so the reader stands on the item element that GetItem
                // reads.
                reader.MoveToContent();
                RpcCheck read = Assert.IsType<RpcCheck>(Reader.GetItem(reader));
                Assert.Equal(rpc, read);
                Assert.Equal(8u, read.RpcCheckDetail.Iteration);
            }
        }
    }
}
