/*
 * Builds link-analysis input for calendar items. ExtractEntities turns the organizer, attendee and
 * resource text into a deduplicated list of lowercased email and domain entities. GetLinkRuleGroup
 * turns one sender entity and one receiver entity into a search rule group that needs both sides
 * to match. The sender must appear in the organizer or optional-attendee address fields, and the
 * receiver in any of the to, cc, required-attendee or room-attendee address fields. Email entities
 * are matched with Contains and domain entities with EndsWith, so a domain matches the addresses
 * that end with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.Indexer.Repositories;
using PrinoVex.Forensic.IndexerItems;

namespace PrinoVex.Forensic.ForensicsFramework.LinkAnalyzer.WorkloadAnalyzers
{
    /// <summary>
    /// The repository is handed straight to the base class, and this class keeps no state of its
    /// own, so instances can be reused across items.
    /// </summary>
    public class CalendarLinkAnalyzer : LinkAnalyzerBase<CalendarItem>
    {
        public CalendarLinkAnalyzer(IDocumentRepository<CalendarItem> CalendarRepo) : base(CalendarRepo)
        {
        }

        public override List<EntityMetadataItem> ExtractEntities(CalendarItem CalendarItem)
        {
            List<EntityMetadataItem> MetaEntities = new List<EntityMetadataItem>();

            // The four parts are joined with single spaces into one string for parsing. Under C#
            // concatenation a null part becomes an empty string, which leaves only extra spaces.
            string InvolvedEntityString = CalendarItem.Organizer + Constants.SpaceString + CalendarItem.OptionalAttendees + Constants.SpaceString + CalendarItem.RequiredAttendees + Constants.SpaceString + CalendarItem.Resources;

            // The result is a keyed collection. Its keys are used directly as entity types, and
            // its values are the strings found for that type.
            var list = ParseEmailAndDomains(InvolvedEntityString);

            foreach (var key in list.Keys)
            {
                foreach (var item in list[key])
                {
                    EntityMetadataItem EntityMeta = new EntityMetadataItem { Entity = item.ToLower(), EntityType = key };
                    MetaEntities.Add(EntityMeta);
                }
            }

            // GroupBy keeps groups in order of first appearance and First keeps the earliest
            // entry. So if the same lowercased text was found under two keys, the type from the
            // key enumerated first wins. The default string comparison is exact and ordinal.
            return MetaEntities.GroupBy(x => x.Entity).Select(x => x.First()).ToList();
        }

        protected override RuleGroup GetLinkRuleGroup(EntityMetadataItem Sender, EntityMetadataItem Receiver)
        {
            // Only RuleGroups is filled here, but both lists are created so that consumers see
            // empty lists rather than null.
            RuleGroup SenderRules = new RuleGroup()
            {
                Condition = Condition.And,
                Rules = new List<Rule>(),
                RuleGroups = new List<RuleGroup>()
            };

            // An entity type other than Email or Domain falls through this switch and adds no
            // group for the sender side. If both switches fall through, the And group has no
            // children at all.
            switch (Sender.EntityType)
            {
                case EntityType.Email:
                    SenderRules.RuleGroups.Add(new RuleGroup()
                    {
                        Condition = Condition.Or,
                        Rules = new List<Rule>( )
                        {
                            new Rule()
                            { 
                                Field = "email_cb_organizer_address",
                                Value = Sender.Entity,
                                SearchType = SearchType.Wildcard,
                                Operator = Operator.Contains,
                            },
                            new Rule()
                            {
                                Field = "email_cb_optional_attendees_address",
                                Value = Sender.Entity,
                                SearchType = SearchType.Wildcard,
                                Operator = Operator.Contains,
                            },
                        }
                    });
                    break;
                case EntityType.Domain:
                    SenderRules.RuleGroups.Add(new RuleGroup()
                    {
                        Condition = Condition.Or,
                        Rules = new List<Rule>( )
                        {
                            new Rule()
                            { 
                                Field = "email_cb_organizer_address",
                                Value = Sender.Entity,
                                SearchType = SearchType.Wildcard,
                                Operator = Operator.EndsWith,
                            },
                            new Rule()
                            {
                                Field = "email_cb_optional_attendees_address",
                                Value = Sender.Entity,
                                SearchType = SearchType.Wildcard,
                                Operator = Operator.EndsWith,
                            },
                        }
                    });
                    break;
            }

            // Receiver matching checks six recipient-side address fields, including the SMTP
            // variants of to and cc. A receiver therefore matches whether it was addressed
            // directly, copied, or listed as a required or room attendee.
            switch (Receiver.EntityType)
            {
                case EntityType.Email:
                    SenderRules.RuleGroups.Add(new RuleGroup()
                    {
                        Condition = Condition.Or,
                        Rules = new List<Rule>( )
                        {
                            new Rule()
                            { 
                                Field = "email_cb_to_address",
                                Value = Receiver.Entity,
                                SearchType = SearchType.Wildcard,
                                Operator = Operator.Contains,
                            },
                            new Rule()
                            { 
                                Field = "email_cb_to_SMTP_address",
                                Value = Receiver.Entity,
                                SearchType = SearchType.Wildcard,
                                Operator = Operator.Contains,
                            },
                            new Rule()
                            { 
                                Field = "email_cb_cc_address",
                                Value = Receiver.Entity,
                                SearchType = SearchType.Wildcard,
                                Operator = Operator.Contains,
                            },
                            new Rule()
                            { 
                                Field = "email_cb_cc_SMTP_address",
                                Value = Receiver.Entity,
                                SearchType = SearchType.Wildcard,
                                Operator = Operator.Contains,
                            },
                            new Rule()
                            {
                                Field = "email_cb_required_attendees_address",
                                Value = Receiver.Entity,
                                SearchType = SearchType.Wildcard,
                                Operator = Operator.Contains,
                            },
                            new Rule()
                            {
                                Field = "email_cb_room_attendees_address",
                                Value = Receiver.Entity,
                                SearchType = SearchType.Wildcard,
                                Operator = Operator.Contains,
                            },
                        }
                    });
                    break;
                // These are the same six fields as the Email case, switched to EndsWith for domain
                // matching.
                case EntityType.Domain:
                    SenderRules.RuleGroups.Add(new RuleGroup()
                    {
                        Condition = Condition.Or,
                        Rules = new List<Rule>( )
                        {
                            new Rule()
                            { 
                                Field = "email_cb_to_address",
                                Value = Receiver.Entity,
                                SearchType = SearchType.Wildcard,
                                Operator = Operator.EndsWith,
                            },
                            new Rule()
                            { 
                                Field = "email_cb_to_SMTP_address",
                                Value = Receiver.Entity,
                                SearchType = SearchType.Wildcard,
                                Operator = Operator.EndsWith,
                            },
                            new Rule()
                            { 
                                Field = "email_cb_cc_address",
                                Value = Receiver.Entity,
                                SearchType = SearchType.Wildcard,
                                Operator = Operator.EndsWith,
                            },
                            new Rule()
                            { 
                                Field = "email_cb_cc_SMTP_address",
                                Value = Receiver.Entity,
                                SearchType = SearchType.Wildcard,
                                Operator = Operator.EndsWith,
                            },
                            new Rule()
                            {
                                Field = "email_cb_required_attendees_address",
                                Value = Receiver.Entity,
                                SearchType = SearchType.Wildcard,
                                Operator = Operator.EndsWith,
                            },
                            new Rule()
                            {
                                Field = "email_cb_room_attendees_address",
                                Value = Receiver.Entity,
                                SearchType = SearchType.Wildcard,
                                Operator = Operator.EndsWith,
                            },
                        }
                    });
                    break;
            }
            // Both sides are collected in one object, so when both are present the sender group
            // always comes before the receiver group.
            return SenderRules;
        }
    }
}
