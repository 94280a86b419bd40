/*
 * Prepares call items for link analysis. ExtractEntities splits the initiator and receiver-name
 * text into lowercased, deduplicated entities, all typed as Email. GetLinkRuleGroup turns a sender
 * and receiver pair into an And of two Contains rules, one on the initiator field and one on the
 * receiver-names field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.Indexer.Repositories;
using PrinoVex.Forensic.IndexerItems;

namespace PrinoVex.Forensic.ForensicsFramework.LinkAnalyzer.WorkloadAnalyzers
{
    public class CallLinkAnalyzer : LinkAnalyzerBase<CallItem>
    {
        public CallLinkAnalyzer(IDocumentRepository<CallItem> CallRepo) : base(CallRepo)
        {
        }

        public override List<EntityMetadataItem> ExtractEntities(CallItem CallItem)
        {
            List<EntityMetadataItem> MetaEntities = new List<EntityMetadataItem>();

            // Every token is typed Email without checking its format. A display name like 'Ann
            // Lee' therefore yields two entities, 'ann' and 'lee'.
            string InvolvedEntityString = CallItem.CallInitiator + Constants.SpaceString + CallItem.RecieverNames;

            // Splitting on both space and ';' drops the empty tokens left by consecutive
            // separators or a null part.
            List<string> InvolvedEmails = InvolvedEntityString.Split(new char[] { ' ', ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();

            foreach (var item in InvolvedEmails)
            {
                EntityMetadataItem EntityMeta = new EntityMetadataItem { Entity = item.ToLower(), EntityType = EntityType.Email };
                MetaEntities.Add(EntityMeta);
            }

            // Duplicates, such as an initiator who also appears among the receiver names, collapse
            // to one entity, keeping the first.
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

            // Only Email is handled, and any other type adds no rule for that side.
            // ExtractEntities only produces Email entities, so its output always yields both
            // rules.
            switch (Sender.EntityType)
            {
                case EntityType.Email:
                    SenderRules.Rules.Add(new Rule()
                    {
                        Field = "call_cb_call_initiator",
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
                        Field = "call_cb_reciever_names",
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
