/*
 * Defines the suppression data of a RED file: a record naming the rule that suppressed an item, a
 * table of rules tagged with the tool that produced it, and the rules themselves. Each property
 * carries the library's own DataMember attribute, so the serializer writes it as a child element
 * under that name. A required property that is null makes serialization throw.
 */
using System;
using System.Xml.Schema;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using Microsoft.MSEC.Serialization;

namespace Microsoft.MSEC.DataContract {
    /// <summary>
    /// Records the id of a rule that suppressed an item.
    /// </summary>
    [DataContract(Name = "suppressedBy")]
    public class ItemSuppressionReasonsTable {
        /// <summary>
        /// Leaves RuleId null; writing the object before it is set throws, because ruleId is
        /// required.
        /// </summary>
        public ItemSuppressionReasonsTable() { }

        public ItemSuppressionReasonsTable(string ruleIdValue)
            : this() {
            this.RuleId = ruleIdValue;
        }

        [DataMember(Name = "ruleId", IsRequired = true)]
        public string RuleId { get; protected set; }
    }
    
    /// <summary>
    /// List of rules used to suppress checks.
    /// </summary>
    [DataContract(Name = "suppressionRules")]
    public sealed class RedSuppressionRules {
        /// <summary>
        /// Created with the object and exposed without a setter, so callers fill this one list in
        /// place and it is never null when written.
        /// </summary>
        private List<RedSuppressionRule> rules = new List<RedSuppressionRule>();

        public RedSuppressionRules() { }

        public RedSuppressionRules(string toolName)
            : this() {
            this.ToolName = toolName;
        }

        [DataMember(Name = "toolName", IsRequired = true)]
        public string ToolName { get; private set; }

        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "List is required for ZenLib deserialization.")]
        [DataMember(Name = "rules", IsRequired = true)]
        public List<RedSuppressionRule> Rules { get { return rules; } }
    }

    /// <summary>
    /// A single suppression rule.
    /// </summary>
    [DataContract(Name = "rule")]
    public class RedSuppressionRule {
        public RedSuppressionRule() { }

        /// <summary>
        /// All four values are rejected when null, because every one of them is a required member.
        /// </summary>
        public RedSuppressionRule(string id, string name, string reason, string logic)
            : this() {
            if (id == null) {
                throw new ArgumentNullException("id");
            }

            if (name == null) {
                throw new ArgumentNullException("name");
            }

            if (reason == null) {
                throw new ArgumentNullException("reason");
            }

            if (logic == null) {
                throw new ArgumentNullException("logic");
            }

            this.Id = id;
            this.Name = name;
            this.Reason = reason;
            this.Logic = logic;
        }

        [DataMember(Name = "id", IsRequired = true)]
        public string Id { get; protected set; }

        [DataMember(Name = "name", IsRequired = true)]
        public string Name { get; protected set; }

        [DataMember(Name = "reason", IsRequired = true)]
        public string Reason { get; protected set; }

        [DataMember(Name = "logic", IsRequired = true)]
        public string Logic { get; protected set; }
    }
}
