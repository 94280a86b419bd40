/*
 * Prepares chat items for link analysis. ExtractEntities splits the sender and participant text
 * into lowercased, deduplicated entities, all typed as Email. GetLinkRuleGroup turns a sender and
 * receiver pair into an And of two Contains rules, one on the chat sender field and one on the
 * participants field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.Indexer.Repositories;
using PrinoVex.Forensic.IndexerItems;

namespace PrinoVex.Forensic.ForensicsFramework.LinkAnalyzer.WorkloadAnalyzers
{
    public class ChatLinkAnalyzer : LinkAnalyzerBase<ChatItem>
    {
        public ChatLinkAnalyzer(IDocumentRepository<ChatItem> ChatRepo) : base(ChatRepo)
        {
        }

        public override List<EntityMetadataItem> ExtractEntities(ChatItem ChatItem)
        {
            List<EntityMetadataItem> MetaEntities = new List<EntityMetadataItem>();

            // The sender comes first in the joined string, so after deduplication it keeps its
            // place ahead of the participants. A null part contributes nothing but a separator.
            string InvolvedEntityString = ChatItem.Sender + Constants.SpaceString + ChatItem.Participants;

            // Both ' ' and ';' separate tokens; the empty entries left by adjacent separators are
            // dropped.
            List<string> InvolvedEmails = InvolvedEntityString.Split(new char[] { ' ', ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();

            foreach (var item in InvolvedEmails)
            {
                // No format check is made: every token becomes an Email entity, including a single
                // word taken from a display name.
                EntityMetadataItem EntityMeta = new EntityMetadataItem { Entity = item.ToLower(), EntityType = EntityType.Email };
                MetaEntities.Add(EntityMeta);
            }

            // A sender who is also listed among the participants appears only once, at the
            // position of its first occurrence.
            return MetaEntities.GroupBy(x => x.Entity).Select(x => x.First()).ToList();
        }

        protected override RuleGroup GetLinkRuleGroup(EntityMetadataItem Sender, EntityMetadataItem Receiver)
        {
            RuleGroup SenderRules = new RuleGroup()
            {
                Condition = Condition.And,
                Rules = new List<Rule>(),
                RuleGroups = new List<RuleGroup>()
            };

            // Only Email entities add a rule. Any other type leaves that side without a condition.
            switch (Sender.EntityType)
            {
                case EntityType.Email:
                    SenderRules.Rules.Add(new Rule()
                    {
                        Field = "chat_cb_sender",
                        Value = Sender.Entity,
                        SearchType = SearchType.Wildcard,
                        Operator = Operator.Contains,
                    });
                    break;
            }

            switch (Receiver.EntityType)
            {
                case EntityType.Email:
                    SenderRules.Rules.Add(new Rule()
                    {
                        Field = "chat_cb_participants",
                        Value = Receiver.Entity,
                        SearchType = SearchType.Wildcard,
                        Operator = Operator.Contains,
                    });
                    break;
            }
            return SenderRules;
        }
    }
}
