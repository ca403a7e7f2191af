/*
 * Checks operations on a RED and on its records. NormalizeKey swaps environment paths in Check
 * keys for bracketed variable names. A RED takes one suppression table tied to a tool name, and
 * suppression reasons round-trip through Logger and Reader in three distinct states. Records
 * compare equal by a few identifying members, and category names map to AttackSurfaceCategory by
 * exact name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.MSEC.DataContract;
using Microsoft.MSEC.ZenLib;
using Xunit;

namespace Security.Tests.Red
{
    public class RedTests
    {
        [Fact]
        public void NormalizeKeyPutsTheLongestEnvironmentPathFirstIntoCheckKeys()
        {
            RED red = new RED();
            red.Items.Add(new Check { Key = @"c:\program files (x86)\app\a.exe" });
            red.Items.Add(new Check { Key = @"C:\Program Files\b.exe;C:\Windows\c.dll" });
            red.Items.Add(new AttackSurface { Key = @"C:\Program Files\b.exe" });
            // Path's value C:\ starts every key, yet no key gets [Path], so the longer match is
            // chosen.
            Hashtable environment = new Hashtable
            {
                { "ProgramFiles", @"C:\Program Files" },
                { "ProgramFiles(x86)", @"C:\Program Files (x86)" },
                { "SystemRoot", @"C:\Windows" },
                { "Path", @"C:\" }
            };

            red.NormalizeKey(environment);

            // The lowercase key matches C:\Program Files (x86), 22 characters, and C:\Program
            // Files, 16, ignoring case; the longer one wins.
            Assert.Equal(@"[ProgramFiles(x86)]\app\a.exe", ((Check)red.Items[0]).Key);
            // Each path in a semicolon-separated key is replaced on its own.
            Assert.Equal(@"[ProgramFiles]\b.exe;[SystemRoot]\c.dll", ((Check)red.Items[1]).Key);
            // AttackSurface keys are left as they were.
            Assert.Equal(@"C:\Program Files\b.exe", ((AttackSurface)red.Items[2]).Key);
        }

        [Fact]
        public void ARedHoldsOneSuppressionTableRemovedOnlyByItsTool()
        {
            RED red = new RED();
            RedSuppressionRules rules = new RedSuppressionRules("scanner");
            rules.Rules.Add(new RedSuppressionRule("r1", "known", "accepted risk", "key == 'a'"));
            red.AddSuppressionRulesTable(rules);

            // Adding a table for another tool throws, and the message names both tools.
            InvalidOperationException refused = Assert.Throws<InvalidOperationException>(() => red.AddSuppressionRulesTable(new RedSuppressionRules("other")));
            Assert.Contains("'other'", refused.Message);
            Assert.Contains("'scanner'", refused.Message);
            // Removing by a tool name that does not own the table leaves it in place.
            red.RemoveSuppressionRulesForTool("other");
            Assert.Same(rules, red.SuppressionRulesTable);
            red.RemoveSuppressionRulesForTool("scanner");
            Assert.Null(red.SuppressionRulesTable);
        }

        [Fact]
        public void SuppressionRulesAndSuppressedByListsAreWrittenAndReadBack()
        {
            RED red = new RED();
            red.RunSettings.ToolVersion = "1";
            RedSuppressionRules rules = new RedSuppressionRules("scanner");
            rules.Rules.Add(new RedSuppressionRule("r1", "known", "accepted risk", "key == 'a'"));
            red.AddSuppressionRulesTable(rules);
            Check suppressed = new Check { IssueClass = "c", IssueType = "t", Key = "a" };
            // Starts an empty reason list; fresh never calls this, and its list reads back as
            // null.
            suppressed.BeginNewItemSuppressionReasons();
            suppressed.ItemSuppressionReasons.Add("r1");
            Check cleared = new Check { IssueClass = "c", IssueType = "t", Key = "b" };
            cleared.BeginNewItemSuppressionReasons();
            Check fresh = new Check { IssueClass = "c", IssueType = "t", Key = "c" };
            red.Items.AddRange(new Item[] { suppressed, cleared, fresh });

            string xml = Logger.GetLog(red);
            RED read = Reader.GetRedFromXml(xml);

            // A null list writes no suppressedBy element at all.
            Assert.DoesNotContain("<suppressedBy", Logger.GetLog(fresh));
            Assert.Equal("scanner", read.SuppressionRulesTable.ToolName);
            RedSuppressionRule rule = Assert.Single(read.SuppressionRulesTable.Rules);
            Assert.Equal(new[] { "r1", "known", "accepted risk", "key == 'a'" }, new[] { rule.Id, rule.Name, rule.Reason, rule.Logic });
            Assert.Equal(new[] { "r1" }, read.Items[0].ItemSuppressionReasons);
            // An empty list reads back empty rather than null, so all three states survive the
            // round trip.
            Assert.Empty(read.Items[1].ItemSuppressionReasons);
            Assert.Null(read.Items[2].ItemSuppressionReasons);
        }

        [Fact]
        public void RecordsAreTheSameFindingByTheirIdentifyingMembers()
        {
            Check check = new Check { IssueClass = "c", IssueType = "t", Key = "k", Result = "PASS", Instance = 1 };
            Check again = new Check { IssueClass = "c", IssueType = "t", Key = "k", Result = "FAIL", Instance = 2 };
            // Result and Instance differ, yet the checks are equal and hash alike, because
            // IssueClass, IssueType and Key match.
            Assert.Equal(check, again);
            Assert.Equal(check.GetHashCode(), again.GetHashCode());
            Assert.NotEqual(check, new Check { IssueClass = "c", IssueType = "t", Key = "other" });
            Assert.NotEqual(check, new Check { IssueClass = "c", IssueType = "other", Key = "k" });
            Assert.False(check.Equals(null));
            // An object of another record type is not equal, even with the same key.
            Assert.False(check.Equals(new Target { Key = "k" }));
            // Checks with all members unset still give a hash, and the same one.
            Assert.Equal(new Check().GetHashCode(), new Check().GetHashCode());

            Target target = new Target { Category = "File", Key = "a", Note = "one" };
            // Target equality ignores Note and depends on Category and Key.
            Assert.Equal(target, new Target { Category = "File", Key = "a", Note = "two" });
            Assert.Equal(target.GetHashCode(), new Target { Category = "File", Key = "a" }.GetHashCode());
            Assert.NotEqual(target, new Target { Category = "Registry", Key = "a" });

            AttackSurface surface = new AttackSurface { Category = "Binary", Key = "a", Description = "one" };
            // AttackSurface likewise ignores Description.
            Assert.Equal(surface, new AttackSurface { Category = "Binary", Key = "a", Description = "two" });
            Assert.Equal(surface.GetHashCode(), new AttackSurface { Category = "Binary", Key = "a" }.GetHashCode());
            Assert.NotEqual(surface, new AttackSurface { Category = "Binary", Key = "b" });
            Assert.False(surface.Equals(target));
        }

        [Fact]
        public void ACategoryNameThatIsNoCategoryIsUnknown()
        {
            Assert.Equal(AttackSurfaceCategory.RPCInterface, new AttackSurface { Category = "RPCInterface" }.GetCategoryEnum());
            // Matching is case-sensitive: a lowercase name gives Unknown, as does no name at all.
            Assert.Equal(AttackSurfaceCategory.Unknown, new AttackSurface { Category = "rpcinterface" }.GetCategoryEnum());
            Assert.Equal(AttackSurfaceCategory.Unknown, new AttackSurface().GetCategoryEnum());
            Assert.Equal(AttackSurfaceCategory.File, new Target { Category = "File" }.GetCategory());
            // Target maps its category the same way; Service gives Unknown here.
            Assert.Equal(AttackSurfaceCategory.Unknown, new Target { Category = "Service" }.GetCategory());
        }
    }
}
