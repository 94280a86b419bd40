/*
 * Treats every number in an SMS's sender and target fields as a phone entity, and turns a
 * sender/receiver pair into a rule tree over the SMS sender and target fields. ExtractEntities
 * lowercases each number and keeps one entry per distinct string. GetLinkRuleGroup adds an
 * And-joined partial rule for each side that is a phone number. The constructor hands the
 * repository straight to LinkAnalyzerBase.
 */
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.IndexerItems;
using System.Collections.Generic;
using System.Linq;
using PrinoVex.Forensic.Indexer.Repositories;

namespace PrinoVex.Forensic.ForensicsFramework.LinkAnalyzer.WorkloadAnalyzers
{
    public class SmsLinkAnalyzer : LinkAnalyzerBase<SmsItem>
    {
        public SmsLinkAnalyzer(IDocumentRepository<SmsItem> SmsRepo) :
            base(SmsRepo)
        {
        }

        public override List<EntityMetadataItem> ExtractEntities(SmsItem SmsItem)
        {
            var metadata = new List<EntityMetadataItem>();
            // The comma joining the sender and target is one of the split characters, so
            // "123,456" gives two entities.
            string Text = SmsItem.SenderID + "," + SmsItem.TargetNos;
            // Splitting on spaces, semicolons and commas drops the empty entries left by doubled
            // or trailing separators.
            List<string> phoneNumbers = Text.Split(new[] { ' ', ';', ',' }, System.StringSplitOptions.RemoveEmptyEntries).ToList();
            foreach (var item in phoneNumbers)
            {
                var phone = new EntityMetadataItem()
                {
                    Entity = item.ToLower(),
                    EntityType = EntityType.PhoneNumber
                };
                metadata.Add(phone);
            }            

            // Duplicates collapse to their first occurrence, so a sender who also appears among
            // the targets yields a single entity.
            return metadata.GroupBy(x => x.Entity).Select(x => x.First()).ToList();
        }        
        
        /// <summary>
        /// Both rules sit directly in the And root, so a match needs the sender number in SenderID
        /// and the receiver number in TargetNos. A side of any other type adds nothing, and if
        /// neither side is a phone number the root stays empty.
        /// </summary>
        protected override RuleGroup GetLinkRuleGroup(EntityMetadataItem Sender, EntityMetadataItem Receiver)
        {
            var Root = new RuleGroup()
            {
                Condition = Condition.And,
                Rules = new List<Rule>(),
                RuleGroups = new List<RuleGroup>()
            };
            //Sender
            switch (Sender.EntityType)
            {
                case EntityType.PhoneNumber:
                    Root.Rules.Add(new Rule()
                    {
                        Field = Utility.Config.SMSBasic.SenderID,
                        Value = Sender.Entity,
                        SearchType = Common.SearchType.Partial,
                        Operator = Common.Operator.And
                    });
                    break;
                default:
                    break;
            }
            //Receiver
            switch (Receiver.EntityType)
            {
                case EntityType.PhoneNumber:
                    Root.Rules.Add(new Rule()
                    {
                        Field = Utility.Config.SMSBasic.TargetNos,
                        Value = Receiver.Entity,
                        SearchType = Common.SearchType.Partial,
                        Operator = Common.Operator.And
                    });
                    break;
                default:
                    break;
            }
            return Root;
        }
    }
}
