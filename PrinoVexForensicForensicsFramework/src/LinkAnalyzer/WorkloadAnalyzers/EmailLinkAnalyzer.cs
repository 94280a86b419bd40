/*
 * Pulls identifying strings out of a mail item and turns a sender/receiver entity pair into a
 * search rule tree over mail fields. ExtractEntities gathers the typed strings
 * ParseEmailAndDomains returns for the recipient and sender fields. It adds every address-shaped
 * string found in the transport header, lowercases them all and keeps one entry per string.
 * GetLinkRuleGroup builds an And root: the sender part targets participants or subject, and the
 * receiver part targets To, CC, BCC or subject, depending on each entity's type. The constructor
 * hands the repository straight to LinkAnalyzerBase.
 */
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.IndexerItems;
using PrinoVex.Forensic.Indexer.Repositories;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using System;

namespace PrinoVex.Forensic.ForensicsFramework.LinkAnalyzer.WorkloadAnalyzers
{
    public class EmailLinkAnalyzer : LinkAnalyzerBase<MailItem>
    {
        public EmailLinkAnalyzer(IDocumentRepository<MailItem> EmailRepo) :
            base(EmailRepo)
        {
        }

        public override List<EntityMetadataItem> ExtractEntities(MailItem MailItem)
        {
            var metadata = new List<EntityMetadataItem>();
            // The four fields are joined with commas into one string before parsing. A null field
            // becomes an empty piece, so the text can hold empty segments such as ",,".
            string Text = MailItem.To + "," + MailItem.CC + "," + MailItem.BCC + "," + MailItem.SenderEmailAddress;
            var domainsList = ParseEmailAndDomains(Text);
            // Each key is the entity type ParseEmailAndDomains assigned, and every string under it
            // becomes one lowercased entity of that type.
            foreach(EntityType collectionItemType in domainsList.Keys)
            {
                foreach (var item in domainsList[collectionItemType])
                {
                    var Email = new EntityMetadataItem()
                    {
                        Entity = item.ToLower(),
                        EntityType = collectionItemType
                    };
                    metadata.Add(Email);
                }
            }

            // Every header match is tagged Email, whatever the parsed fields already produced.
            var headerContainedEmailIDs = ExtractEmailIdsFromHeader(MailItem.TransportMessageHeader);
            foreach (var item in headerContainedEmailIDs)
            {
                var Email = new EntityMetadataItem()
                {
                    Entity = item.ToLower(),
                    EntityType = EntityType.Email
                };
                metadata.Add(Email);
            }

            // Grouping by the lowercased Entity keeps only the first occurrence. A string found
            // both in To and in the header therefore stays once, with the type from the parsed
            // fields, because those were added first.
            return metadata.GroupBy(x => x.Entity).Select(x => x.First()).ToList();
        }        

        /// <summary>
        /// Returns every substring of the header that fits the address pattern, or an empty list
        /// for a null or empty header.
        /// </summary>
        private List<string> ExtractEmailIdsFromHeader(string Header)
        {
            var idList = new List<string>();
            if (string.IsNullOrEmpty(Header))
                return idList;
            // The pattern needs a local part of letters, digits and _.+-, then an @, one domain
            // label, a dot, and a run of letters, digits, dots and hyphens. A bare name with no
            // dotted domain does not match.
            var regex = MatchRegex("[a-zA-Z0-9_.+-]+@[a-zA-Z0-9-]+\\.[a-zA-Z0-9-.]+",Header);
            foreach (Match match in regex)
            {
                idList.Add(match.Value);
            }
            return idList;
        }

        /// <summary>
        /// Joins the sender and receiver conditions under an And root. Entity types without a case,
        /// Domain included, add nothing, so a pair of such entities yields a root with no rules or
        /// groups. For example, an Email sender and an ORGName receiver named Sales give a
        /// participants rule for the address plus a Subject wildcard rule with value *Sales*.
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
                case EntityType.Person:
                    Root.Rules.Add(new Rule()
                    {
                        Field = Utility.Config.MailConfig.MailField.Participants, //participants
                        Value = Sender.Entity,
                        SearchType = Common.SearchType.Partial,
                        Operator = Common.Operator.And
                    });
                    break;
                case EntityType.ORGName:
                    // The organisation name is wrapped in asterisks and matched as a wildcard on
                    // Subject, so the name can appear anywhere in the subject line.
                    Root.Rules.Add(new Rule()
                    {
                        Field = Utility.Config.MailConfig.MailField.Subject,
                        Value = "*" + Sender.Entity + "*",
                        SearchType = Common.SearchType.Wildcard,
                        Operator = Common.Operator.Or
                    });
                    break;
                case EntityType.Email:
                    Root.Rules.Add(new Rule()
                    {
                        Field = Utility.Config.MailConfig.MailField.Participants, //participants
                        Value = Sender.Entity,
                        SearchType = Common.SearchType.Partial,
                        Operator = Common.Operator.Or
                    });
                    break;
                case EntityType.Domain:
                    break;
                default:
                    break;
            }
            //Receiver
            switch (Receiver.EntityType)
            {
                case EntityType.Person:
                    // A Person receiver may appear in any one of CC, To or BCC, so the three rules
                    // sit in their own Or group nested under the And root.
                    Root.RuleGroups.Add(new RuleGroup()
                    {
                        Condition = Condition.Or,
                        Rules = new List<Rule>()
                        {
                            new Rule()
                            {
                                Field = Utility.Config.MailConfig.MailField.CC,
                                Value = Receiver.Entity,
                                SearchType = Common.SearchType.Partial,
                                Operator = Common.Operator.And
                            },
                            new Rule()
                            {
                                Field = Utility.Config.MailConfig.MailField.To,
                                Value = Receiver.Entity,
                                SearchType = Common.SearchType.Partial,
                                Operator = Common.Operator.And
                            },
                            new Rule()
                            {
                                Field = Utility.Config.MailConfig.MailField.BCC,
                                Value = Receiver.Entity,
                                SearchType = Common.SearchType.Partial,
                                Operator = Common.Operator.And
                            }
                        }
                    });
                    break;
                case EntityType.ORGName:
                    // Unlike the Person and Email cases, an ORGName receiver adds its Subject rule
                    // directly to the root rules instead of a nested group.
                    Root.Rules.Add(new Rule()
                    {
                        Field = Utility.Config.MailConfig.MailField.Subject,
                        Value = string.Format("*{0}*",Receiver.Entity),
                        SearchType = Common.SearchType.Wildcard,
                        Operator = Common.Operator.Or
                    });
                    break;
                case EntityType.Email:
                    // This is the same three-field Or group as for Person. Only the Operator on
                    // each rule differs: Or here instead of And.
                    Root.RuleGroups.Add(new RuleGroup()
                    {
                        Condition = Condition.Or,
                        Rules = new List<Rule>()
                        {
                            new Rule()
                            {
                                Field = Utility.Config.MailConfig.MailField.CC,
                                Value = Receiver.Entity,
                                SearchType = Common.SearchType.Partial,
                                Operator = Common.Operator.Or
                            },
                            new Rule()
                            {
                                Field = Utility.Config.MailConfig.MailField.To,
                                Value = Receiver.Entity,
                                SearchType = Common.SearchType.Partial,
                                Operator = Common.Operator.Or
                            },
                            new Rule()
                            {
                                Field = Utility.Config.MailConfig.MailField.BCC,
                                Value = Receiver.Entity,
                                SearchType = Common.SearchType.Partial,
                                Operator = Common.Operator.Or
                            }
                        }
                    });
                    break;
                case EntityType.Domain:
                    break;
                default:
                    break;
            }
            return Root;
        }
    }
}
