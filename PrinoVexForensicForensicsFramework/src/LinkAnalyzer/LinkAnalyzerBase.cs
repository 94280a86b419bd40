using System.Collections.Generic;
using System.Text.RegularExpressions;
using PrinoVex.Forensic.IndexerItems;
using PrinoVex.Forensic.Indexer.Repositories;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model;

namespace PrinoVex.Forensic.ForensicsFramework.LinkAnalyzer
{
    //The LinkAnalyzerBase class is the common class which can be implemented by all the link analyzers and can be extended to create any new workload analyzers
    public abstract class LinkAnalyzerBase<T> : ILinkAnalyzer<T>
        where T : BaseItem
    {
        protected IDocumentRepository<T> DocumentRepository { get; private set; }

        /// <summary>
        /// This protected method is called by base constructors of all analyzers
        /// </summary>
        protected LinkAnalyzerBase(IDocumentRepository<T> DocumentRepository)
        {
            this.DocumentRepository = DocumentRepository;
        }

        /// <summary>
        /// This is the method to extract participants (entities) for a specific workload
        /// </summary>
        public abstract List<EntityMetadataItem> ExtractEntities(T Item);

        /// <summary>
        /// Generic method to generate all possible links between entities obtained previously
        /// </summary>
        public EntityLinks GenerateEntityLinks(List<EntityMetadataItem> Participants, RuleGroup AppliedSearchCriteria)
        {
            // The relation list is created up front, so an empty participant list returns an empty
            // list rather than null.
            EntityLinks EntityLinks = new EntityLinks()
            {
                EntityRelations = new List<EntityRelation>()
            };

            // Every ordered pair is counted, including each participant with itself and both
            // directions; n participants give n*n relations and n*n repository count queries.
            foreach (var Source in Participants)
            {
                foreach (var Destination in Participants)
                {
                    EntityRelation relation = new EntityRelation()
                    {
                        SourceEntity = Source,
                        DestinationEntity = Destination
                    };
                    RuleGroup LinkRuleGroup = this.GetLinkRuleGroup(Source, Destination);
                    RuleGroup EffectiveRuleGroup;
                    
                    // With search criteria, the pair rule and the criteria are joined with AND so
                    // only items matching both are counted; without them the pair rule alone
                    // applies.
                    if (AppliedSearchCriteria != null)
                    {
                        EffectiveRuleGroup = new RuleGroup()
                        {
                            Condition = Condition.And,
                            RuleGroups = new List<RuleGroup>
                        {
                            LinkRuleGroup,
                            AppliedSearchCriteria
                        }
                        };
                    }
                    else
                    {
                        EffectiveRuleGroup = LinkRuleGroup;
                    }

                    relation.Count = this.DocumentRepository.GetCount(EffectiveRuleGroup);
                    EntityLinks.EntityRelations.Add(relation);
                }
            }

            return EntityLinks;
        }

        /// <summary>
        /// This method will return link analysis ruleset for one entity type
        /// </summary>
        protected abstract RuleGroup GetLinkRuleGroup(EntityMetadataItem Sender, EntityMetadataItem Receiver);

        /// <summary>
        /// This method is specifically for email-based workloads, and will parse a string of email addresses
        /// </summary>
        protected Dictionary<EntityType, List<string>> ParseEmailAndDomains(string RecipientString)
        {
            // Both keys always exist, so callers can index User and Domain without checking, even
            // for empty input.
            Dictionary<EntityType, List<string>> dReturn = new Dictionary<EntityType, List<string>>
            {
                { EntityType.User, new List<string>() },
                { EntityType.Domain, new List<string>() }
            };

            if (string.IsNullOrEmpty(RecipientString))
                return dReturn;

            // Only address-shaped substrings are kept; names, separators and other text in the
            // recipient string are skipped.
            MatchCollection Participants = this.MatchRegex("([a-zA-Z0-9_\\-\\.]+)@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.)|(([a-zA-Z0-9\\-]+\\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\\]?)", RecipientString);
            foreach (Match Participant in Participants)
            {
                // User and Domain lists stay index-aligned: the domain at each position belongs to
                // the address at the same position, and duplicates are kept.
                dReturn[EntityType.User].Add(Participant.Value);
                dReturn[EntityType.Domain].Add(Participant.Value.Split('@')[1]);
            }

            return dReturn;
        }

        /// <summary>
        /// This method will generate MatchCollection based on the Regex expression.
        /// </summary>
        protected MatchCollection MatchRegex(string Expression, string stringToMatch)
        {
            // A new Regex is built on every call, so the Compiled option adds compile cost to each
            // call; matching ignores case.
            Regex rx = new Regex(Expression, RegexOptions.Compiled | RegexOptions.IgnoreCase);
            return rx.Matches(stringToMatch);
        }
    }
}
