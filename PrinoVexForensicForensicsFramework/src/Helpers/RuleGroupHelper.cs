/*
 * Builds one nested rule tree from a search query so that every part the user filled in must hold
 * at once. The root group joins with And. A non-empty simple rule and a non-empty user rule group
 * go in unchanged. Custodians become an Or of per-custodian groups, and keywords become an Or of
 * partial-match rules. Parts left null or empty add nothing, so an empty query yields a root with
 * no rules and no groups.
 */
using Newtonsoft.Json.Linq;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model.Case;
using System.Collections.Generic;
using Object = System.Object;

namespace PrinoVex.Forensic.ForensicsFramework.Helpers
{
    public static class RuleGroupHelper
    {
        public static RuleGroup SearchQueryToRuleGroup(SearchQuery SearchQuery)
        {
            var Root = new RuleGroup()
            {
                Rules = new List<Rule>(),
                Condition = Condition.And,
                RuleGroups = new List<RuleGroup>()
            };
            // A simple rule whose Value is null or empty is dropped rather than added as a match
            // on nothing.
            if (SearchQuery.SimpleSearchRule != null && !string.IsNullOrEmpty(SearchQuery.SimpleSearchRule.Value))
                Root.Rules.Add(SearchQuery.SimpleSearchRule);
            // The user's own group is kept only if it has at least one rule or subgroup. Both of
            // its lists must be non-null here, because their Count is read.
            if (SearchQuery.RuleGroup != null && (SearchQuery.RuleGroup.Rules.Count > 0 || SearchQuery.RuleGroup.RuleGroups.Count > 0))
                Root.RuleGroups.Add(SearchQuery.RuleGroup);

            if (SearchQuery.Custodians != null && SearchQuery.Custodians.Count > 0)
            {
                var custodiansGroup = new RuleGroup()
                {
                    Rules = new List<Rule>(),
                    Condition = Condition.Or,
                    RuleGroups = new List<RuleGroup>()
                };
                // Each entry is cast to JObject by the foreach and then deserialized to a
                // Custodian, so an entry of any other type throws. With custodian 7 owning
                // evidences 3 and 4, the group added is custodian 7 And (evidence 3 Or evidence
                // 4), and all such groups are joined by Or.
                foreach (JObject item in SearchQuery.Custodians)
                {
                    Custodian custodian = item.ToObject<Custodian>();
                    var evdRuleGrp = new RuleGroup()
                    {
                        Rules = new List<Rule>(),
                        Condition = Condition.Or
                    };
                    Rule CustodianRule = new Rule()
                    {
                        Field = Utility.Config.Custodian_Field,
                        Value = custodian.ID.ToString(),
                        SearchType = SearchType.Partial,
                    };

                    // A custodian with no evidences leaves evdRuleGrp empty, but that group is
                    // still nested under the custodian rule.
                    foreach (Evidence item2 in custodian.Evidences)
                    {
                        Rule EvidenceRule = new Rule()
                        {
                            Field = Utility.Config.Evidence_Field,
                            Value = item2.ID.ToString(),
                            SearchType = SearchType.Partial,
                        };
                        evdRuleGrp.Rules.Add(EvidenceRule);
                    }
                    var ruleGrp = new RuleGroup()
                    {
                        Rules = new List<Rule>()
                        {
                            CustodianRule
                        },
                        Condition = Condition.And,
                        RuleGroups = new List<RuleGroup>()
                        {
                            evdRuleGrp
                        }
                    };
                    custodiansGroup.RuleGroups.Add(ruleGrp);
                }
                Root.RuleGroups.Add(custodiansGroup);
            }

            if (SearchQuery.Keywords != null && SearchQuery.Keywords.Count > 0)
            {
                var keywordGrp = new RuleGroup()
                {
                    Rules = new List<Rule>(),
                    Condition = Condition.Or,
                };
                foreach (Keyword item in SearchQuery.Keywords)
                {
                    // No Field is set, so each keyword rule carries only its value and the partial
                    // search type.
                    Rule rule = new Rule()
                    {                        
                        Value = item.Name,
                        SearchType = SearchType.Partial
                    };
                    keywordGrp.Rules.Add(rule);

                }
                Root.RuleGroups.Add(keywordGrp);
            }
            
            return Root;
        }
    }
}
