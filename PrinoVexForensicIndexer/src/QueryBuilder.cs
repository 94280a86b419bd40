/*
 * Turns a tree of rule groups into one NEST query for the search engine. ProcessFilter walks the
 * groups depth-first and hands each rule to ProcessRule. ProcessRule chooses a builder by
 * SearchType, and the builder then picks a shape by Operator and data type. A rule with an empty
 * Field is searched over the configured DefaultSearchFields, and each extra nested field gets its
 * own nested clause. A rule flagged IsNestedField is wrapped in a nested query on the first
 * segment of its Field. The Contains-style branches also write the searched subfield back into the
 * rule's FieldToHighlight, so callers get the rule object back changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nest;
using PrinoVex.Forensic.Common;
using Operator = PrinoVex.Forensic.Common.Operator;


namespace PrinoVex.Forensic.Indexer
{



    /// <summary>
    /// Builds a query tree for the search index from a nested RuleGroup. SetFilter or ProcessFilter
    /// fills QueryContainer, and Build returns it. The instance keeps state between calls:
    /// NestedUniqueIdentifier grows with every nested default-field query and every repeated nested
    /// rule value, so inner-hit names stay distinct across every rule processed by one builder.
    /// </summary>
    public class QueryBuilder : IQueryBuilder
    {

        /// <summary>
        /// Holds the result of the most recent SetFilter. It starts as an empty MultiMatchQuery, so
        /// calling Build before any SetFilter returns that placeholder rather than null.
        /// </summary>
        private QueryContainer QueryContainer { get; set; }
        /// <summary>
        /// Stays null until SetDefaultSearchFields is called. Every branch that serves a rule with
        /// an empty Field reads it, so such a rule throws NullReferenceException when no defaults
        /// were set.
        /// </summary>
        private DefaultSearchFields DefaultSearchFields { get; set; }
        /// <summary>
        /// Only increments and is never reset. Each default nested field consumes one value, and so
        /// does each repeated nested rule value. For example, with the counter at 3, the default
        /// field "items.body" gets the inner-hit name "items.body3" and the counter moves to 4.
        /// </summary>
        int NestedUniqueIdentifier;
        /// <summary>
        /// Inner-hit names already given to nested rules (see InnerHitsName).
        /// </summary>
        readonly HashSet<string> NestedRuleInnerHitsNames = new HashSet<string>();
        public QueryBuilder()
        {
            NestedUniqueIdentifier = 0;
            QueryContainer = new MultiMatchQuery();
        }
        /// <summary>
        /// Sets the filter criteria
        /// </summary>
        /// <param name="RuleGroup">RuleGroup object with the appropriate search criteria</param>
        /// <returns></returns>
        public IQueryBuilder SetFilter(RuleGroup RuleGroup)
        {
            // The new filter fully replaces the previous container; nothing from an earlier
            // SetFilter is merged in. The inner-hit name set and the counter carry over, though,
            // so a value first used by an earlier filter gets a suffixed name here.
            if (RuleGroup == null) throw new ArgumentNullException("RuleGroup");
            QueryContainer = ProcessFilter(RuleGroup);
            return this;
        }

        /// <summary>
        /// SetFilter builds the query immediately, so this must be called first whenever any rule,
        /// at any depth, leaves Field empty.
        /// </summary>
        public IQueryBuilder SetDefaultSearchFields(DefaultSearchFields Fields)
        {
            if (Fields == null) throw new ArgumentNullException("Fields");
            DefaultSearchFields = Fields;
            return this;
        }
        /// <summary>
        /// Pre-processing of the filter rule in order to generate the appropriate queries
        /// </summary>
        /// <param name="RuleGroup">The filter received</param>
        /// <returns>An elastic search query</returns>
        public QueryContainer ProcessFilter(RuleGroup RuleGroup)
        {
            // mustQueries, shouldQueries and mustNotQueries collect the AND, OR and NOT children. A
            // group has one Condition, so only one list is ever filled per group.
            List<QueryContainer> mustQueries = new List<QueryContainer>();
            List<QueryContainer> shouldQueries = new List<QueryContainer>();
            List<QueryContainer> mustNotQueries = new List<QueryContainer>();

            QueryContainer mustQuery, shouldQuery, mustNotQuery;

            QueryContainer subQuery;

            // A null Rules list is skipped, so a group may hold only child groups.
            if (RuleGroup.Rules != null)
            {
                foreach (Rule Rule in RuleGroup.Rules)
                {
                    subQuery = ProcessRule(Rule);
                    // The switch runs once per rule. A Condition that is not And, Or or Not
                    // matches no case: the rule is still built, which can advance the counter, but
                    // it is then dropped.
                    switch (RuleGroup.Condition)
                    {
                        case Condition.And:
                            mustQueries.Add(subQuery);
                            break;
                        case Condition.Or:
                            shouldQueries.Add(subQuery);
                            break;
                        case Condition.Not:
                            mustNotQueries.Add(subQuery);
                            break;
                    }
                }
            }

            QueryContainer groupQuery;

            // When RuleGroups is null, the null-conditional gives a null Count and the comparison
            // is false, so null and empty lists are both skipped.
            if (RuleGroup.RuleGroups?.Count > 0)
            {
                foreach (RuleGroup ChildRuleGroup in RuleGroup.RuleGroups)
                {
                    // Recurses with the same builder, so child groups share the counter and the
                    // name set. Children are appended after the group's own rules. For example, an
                    // And group with rules A and B and an Or child holding C and D yields must [A,
                    // B, should [C, D]].
                    groupQuery = ProcessFilter(ChildRuleGroup);
                    switch (RuleGroup.Condition)
                    {
                        case Condition.And:
                            mustQueries.Add(groupQuery);
                            break;
                        case Condition.Or:
                            shouldQueries.Add(groupQuery);
                            break;
                        case Condition.Not:
                            mustNotQueries.Add(groupQuery);
                            break;
                    }
                }
            }

            // With NegateCriteria set, each collected clause is wrapped by NEST's ! operator,
            // which places it under must_not. A negated And group of A and B therefore matches
            // documents that do not satisfy both. A negated Or group excludes documents that match
            // any of its children.
            mustQuery = !RuleGroup.NegateCriteria ? (QueryContainer) new BoolQuery
                                  {Must = mustQueries} : !new BoolQuery {Must = mustQueries};
            shouldQuery = !RuleGroup.NegateCriteria ? (QueryContainer) new BoolQuery
                                  {Should = shouldQueries} : !new BoolQuery {Should = shouldQueries};
            // Combining with && merges the pieces into one bool query. An empty BoolQuery or
            // MultiMatchQuery from NEST is treated as conditionless and drops out. For example, an
            // OR group with two rules ends up as a single should clause holding those two rules,
            // and a NOT group as a must_not clause that none of its rules may match.
            mustNotQuery = !RuleGroup.NegateCriteria ? (QueryContainer) new BoolQuery
                                  {MustNot = mustNotQueries} : !new BoolQuery {MustNot = mustNotQueries};
            return new MultiMatchQuery() && mustQuery && shouldQuery && mustNotQuery;
        }
        /// <summary>
        /// Building the query
        /// </summary>
        /// <V><T>There is no need of any input parameter here the RuleGroup has to be set before invoking Build</T></V>
        /// <returns>An elastic search query!</returns>
        public QueryContainer Build()
        {
            // Returns the stored container instance as it is. It does not rebuild or copy it, so
            // repeated calls give the same object.
            return QueryContainer;
        }

        /// <summary>
        /// Processing a single rule
        /// </summary>
        /// <param name="Rule">The search criteria</param>
        /// <returns>An elastic search query</returns>
        private QueryContainer ProcessRule(Rule Rule)
        {
            // Fuzzy goes through GetFuzzyQuery, not GetPhraseQuery. GetPhraseQuery is reached
            // only from GetQueryForText, when the value is wrapped in double quotes. Unhandled
            // search types return null.
            switch (Rule.SearchType)
            {
                // A null from the default case below is added to the parent's clause list like any
                // other child.
                case SearchType.General:
                    return GetGeneralQuery(Rule);
                case SearchType.Fuzzy:
                    return GetFuzzyQuery(Rule);
                case SearchType.Proximity:
                    return GetProximityQuery(Rule);
                case SearchType.Stem:
                    return GetStemQuery(Rule);
                case SearchType.Regx:
                    return GetRegxQuery(Rule);
                case SearchType.Wildcard:
                    return GetWildcardQuery(Rule);
                case SearchType.Terms:
                    return GetTermsQuery(Rule);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Processes a general type search
        /// </summary>
        /// <param name="Rule">The search criteria</param>
        /// <returns>An elastic search query</returns>
        private QueryContainer GetGeneralQuery(Rule Rule)
        {
            // Only the String branch looks at text-style operators such as Contains or StartsWith.
            // The Date, Number and Boolean branches parse Value and throw when it does not parse.
            switch (Rule.Type)
            {
                case FieldDataType.String:
                    return GetQueryForText(Rule);
                case FieldDataType.Date:
                    return GetQueryForDateRange(Rule);
                case FieldDataType.Number:
                    return GetQueryForNumberRange(Rule);
                case FieldDataType.Boolean:
                    return GetQueryForBoolean(Rule);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Handles processing for a phrase query type
        /// </summary>
        /// <param name="Rule">The search criteria</param>
        /// <returns>An elastic search query</returns>
        private QueryContainer GetPhraseQuery(Rule Rule)
        {
            // Rule.Value is passed on with its surrounding double quotes still in it.
            // GetQueryForText chose this method by testing for them, and neither method strips
            // them.
            if (string.IsNullOrEmpty(Rule.Field))
            {
                var query = new MultiMatchQuery
                {
                    Query = Rule.Value,
                    Fields = DefaultSearchFields.GeneralSearch.Fields,
                    Type = Nest.TextQueryType.Phrase
                };
                // Each configured nested field gets its own nested clause. The flat multi_match is
                // added last, and the should list lets a document match through any one of them.
                if (DefaultSearchFields.GeneralSearch.AdditionalNestedFields != null)
                {
                    List<QueryContainer> list = new List<QueryContainer>();
                    foreach (string _Field in DefaultSearchFields.GeneralSearch.AdditionalNestedFields)
                    {
                        QueryContainer multiquery = new MultiMatchQuery
                        {
                            Query = Rule.Value,
                            Fields = _Field,
                            Type = Nest.TextQueryType.Phrase
                        };
                        // The text before the first dot is the nested path. For example,
                        // "items.body" gives path "items", and a name with no dot gives the whole
                        // name as the path.
                        string nestedPath = _Field.Split('.')[0];
                        multiquery = GetNestedQuery(nestedPath, $"{_Field}{NestedUniqueIdentifier++}", multiquery);
                        list.Add(multiquery);
                    }
                    list.Add(query);
                    return new BoolQuery { Should = list };
                }
                else
                {
                    return query;
                }
            }
            else
            {
                // With an explicit Field, this is a plain match_phrase on that one field.
                // DefaultSearchFields is not read, and IsNestedField is handled by the caller,
                // GetQueryForText.
                return new MatchPhraseQuery { Field = Rule.Field, Query = Rule.Value };
            }
        }

        /// <summary>
        /// Returns a multi match query
        /// </summary>
        /// <param name="Rule">The search criteria</param>
        /// <returns>An elastic search query</returns>
        private QueryContainer GetMultimatchQuery(Rule Rule)
        {
            // Value is set once; the fields come from either the defaults or Rule.Field below.
            MultiMatchQuery query = new MultiMatchQuery { Query = Rule.Value };
            if (string.IsNullOrEmpty(Rule.Field))
            {
                query.Fields = DefaultSearchFields.GeneralSearch.Fields;
                // When there are no nested defaults, the flat query over the default fields falls
                // through to the final return.
                if (DefaultSearchFields.GeneralSearch.AdditionalNestedFields != null)
                {
                    List<QueryContainer> list = new List<QueryContainer>();
                    foreach (string _Field in DefaultSearchFields.GeneralSearch.AdditionalNestedFields)
                    {
                        QueryContainer multiquery = new MultiMatchQuery { Query = Rule.Value, Fields = _Field };
                        string nestedPath = _Field.Split('.')[0];
                        multiquery = GetNestedQuery(nestedPath, $"{_Field}{NestedUniqueIdentifier++}", multiquery);
                        list.Add(multiquery);
                    }
                    list.Add(query);
                    return new BoolQuery { Should = list };
                }
            }
            else
            {
                query.Fields = Rule.Field;
            }
            return query;
        }

        /// <summary>
        /// Handles processing for a fuzzy query type
        /// </summary>
        /// <param name="Rule">The search criteria</param>
        /// <returns>An elastic search query</returns>
        private Nest.QueryContainer GetFuzzyQuery(PrinoVex.Forensic.Common.Rule Rule)
        {
            // Operators ordered before Contains or after NotContains take the general branch.
            // That branch is negated unless the operator is Equal. Contains and NotContains, plus
            // any enum value between them, go to the edge_ngrammed subfield. This relies on the
            // declared order of the Operator enum.
            if (PrinoVex.Forensic.Common.Operator.Contains > Rule.Operator ||
                 PrinoVex.Forensic.Common.Operator.NotContains < Rule.Operator)
            {
                // Fuzziness.Auto leaves the edit distance to the engine, which chooses it from the
                // length of each term.
                MultiMatchQuery query = new Nest.MultiMatchQuery
                {
                    Query = Rule.Value,
                    Fuzziness = Nest.Fuzziness.Auto
                };
                // The early return with nested defaults applies the Equal/negation step itself.
                if (string.IsNullOrEmpty(Rule.Field))
                {
                    // The FuzzySearch defaults are used here, not GeneralSearch, so fuzzy rules
                    // can cover a different field set.
                    query.Fields = DefaultSearchFields.FuzzySearch.Fields;
                    if (DefaultSearchFields.FuzzySearch.AdditionalNestedFields != null)
                    {
                        List<QueryContainer> list = new List<QueryContainer>();
                        foreach (string _Field in DefaultSearchFields.FuzzySearch.AdditionalNestedFields)
                        {
                            QueryContainer multiquery = new Nest.MultiMatchQuery
                            {
                                Query = Rule.Value,
                                Fields = _Field,
                                Fuzziness = Nest.Fuzziness.Auto
                            };
                            string nestedPath = _Field.Split('.')[0];
                            multiquery = GetNestedQuery(nestedPath, $"{_Field}{NestedUniqueIdentifier++}", multiquery);
                            list.Add(multiquery);
                        }
                        list.Add(query);
                        return Rule.Operator == Operator.Equal ? (QueryContainer)new BoolQuery { Should = list } : !new BoolQuery { Should = list };
                    }
                }
                else
                {
                    query.Fields = Rule.Field;
                }
                // The wrap takes its path from Rule.Field, before any negation is applied, so a
                // negated result excludes parents that have any matching sub-record.
                if (Rule.IsNestedField)
                {
                    var nestedQueryContainer = GetNestedQuery(Rule, query);
                    return Rule.Operator == PrinoVex.Forensic.Common.Operator.Equal ? nestedQueryContainer : !nestedQueryContainer;
                }
                return Rule.Operator == PrinoVex.Forensic.Common.Operator.Equal ? query : !query;
            }
            else
            {
                // In this branch, Contains keeps the fuzzy match on the edge_ngrammed subfield.
                // NotContains, and any operator ordered between the two, negates it.
                // DefaultSearchFields is never read here, so this branch depends on Rule.Field.
                QueryContainer wildcardquery = new Nest.MultiMatchQuery
                {
                    Fields = Rule.Field + ".edge_ngrammed",
                    Query = Rule.Value,
                    Fuzziness = Nest.Fuzziness.Auto
                };
                // This writes to the caller's rule object. The highlighted field then matches the
                // subfield actually searched, not the bare Field.
                Rule.FieldToHighlight = Rule.Field + ".edge_ngrammed";
                if (Rule.IsNestedField)
                    wildcardquery = GetNestedQuery(Rule, wildcardquery);
                return Rule.Operator == PrinoVex.Forensic.Common.Operator.Contains ? wildcardquery : !wildcardquery;
            }
        }

        /// <summary>
        /// Handles processing for a proximity query type
        /// </summary>
        /// <param name="Rule">The search criteria</param>
        /// <returns>An elastic search query</returns>
        private Nest.QueryContainer GetProximityQuery(Rule Rule)
        {
            // The operator split follows the same enum-order rule as in GetFuzzyQuery.
            if (PrinoVex.Forensic.Common.Operator.Contains > Rule.Operator ||
                 PrinoVex.Forensic.Common.Operator.NotContains < Rule.Operator)
            {
                // The default-field path returns without IsNestedField; both paths negate every
                // operator but Equal.
                if (string.IsNullOrEmpty(Rule.Field))
                {
                    // Slop sets how many position moves are allowed between phrase terms. With
                    // Slop 1, "red car" also matches "red fast car"; with 0 the terms must be
                    // adjacent and in order.
                    MultiMatchQuery query = new MultiMatchQuery
                    {
                        Fields = DefaultSearchFields.ProximitySearch.Fields,
                        Query = Rule.Value,
                        Slop = Rule.Slop,
                        Type = TextQueryType.Phrase
                    };
                    if (DefaultSearchFields.ProximitySearch.AdditionalNestedFields != null)
                    {
                        List<QueryContainer> list = new List<QueryContainer>();
                        foreach (string _Field in DefaultSearchFields.ProximitySearch.AdditionalNestedFields)
                        {
                            QueryContainer multiquery = new MultiMatchQuery
                            {
                                Query = Rule.Value,
                                Fields = _Field,
                                Slop = Rule.Slop,
                                Type = Nest.TextQueryType.Phrase
                            };
                            string nestedPath = _Field.Split('.')[0];
                            multiquery = GetNestedQuery(nestedPath, $"{_Field}{NestedUniqueIdentifier++}", multiquery);
                            list.Add(multiquery);
                        }
                        list.Add(query);
                        return Rule.Operator == Operator.Equal ? (QueryContainer)new BoolQuery { Should = list } : !new BoolQuery { Should = list };
                    }
                    else
                    {
                        return Rule.Operator == Operator.Equal ? (QueryContainer)query : !query;
                    }
                }
                else
                {
                    // The explicit-field phrase is returned without reading IsNestedField.
                    QueryContainer query = new MatchPhraseQuery
                    {
                        Field = Rule.Field,
                        Query = Rule.Value,
                        Slop = Rule.Slop
                    };
                    return Rule.Operator == Common.Operator.Equal ? query : !query;
                }
            }
            else
            {
                // Contains and NotContains use the phrase on the edge_ngrammed subfield. The
                // nested wrap happens before negation, so NotContains excludes parents that
                // have any matching sub-record.
                QueryContainer phraseQuery = new MatchPhraseQuery
                {
                    Field = Rule.Field + ".edge_ngrammed",
                    Query = Rule.Value,
                    Slop = Rule.Slop
                };
                Rule.FieldToHighlight = Rule.Field + ".edge_ngrammed";
                if (Rule.IsNestedField)
                    phraseQuery = GetNestedQuery(Rule, phraseQuery);
                return Rule.Operator == Operator.Contains ? phraseQuery : !phraseQuery;
            }
        }

        /// <summary>
        /// Processes filter and builds a query for STEM type search
        /// </summary>
        /// <param name="Rule">The search criteria</param>
        /// <returns>An Elastic Search Query</returns>
        private QueryContainer GetStemQuery(Rule Rule)
        {
            // This uses the same enum-order split; operators outside Contains..NotContains take
            // the multi_match path.
            if (PrinoVex.Forensic.Common.Operator.Contains > Rule.Operator || PrinoVex.Forensic.Common.Operator.NotContains < Rule.Operator)
            {
                MultiMatchQuery query = new Nest.MultiMatchQuery { Query = Rule.Value };
                if (string.IsNullOrEmpty(Rule.Field))
                {
                    // With no explicit Field, the configured StemSearch fields are used as listed,
                    // with no ".stemmed" suffix added.
                    query.Fields = DefaultSearchFields.StemSearch.Fields;
                    if (DefaultSearchFields.StemSearch.AdditionalNestedFields != null)
                    {
                        List<QueryContainer> list = new List<QueryContainer>();
                        foreach (string _Field in DefaultSearchFields.StemSearch.AdditionalNestedFields)
                        {
                            QueryContainer multiquery = new Nest.MultiMatchQuery { Query = Rule.Value, Fields = _Field };
                            string nestedPath = _Field.Split('.')[0];
                            multiquery = GetNestedQuery(nestedPath, $"{_Field}{NestedUniqueIdentifier++}", multiquery);
                            list.Add(multiquery);
                        }
                        list.Add(query);
                        return Rule.Operator == Operator.Equal ? (QueryContainer)new BoolQuery { Should = list } : !new BoolQuery { Should = list };
                    }
                }
                else
                {
                    // With an explicit Field, only its ".stemmed" subfield is searched.
                    query.Fields = Rule.Field + ".stemmed";
                }
                QueryContainer stemquery = query;
                if (Rule.IsNestedField)
                    stemquery = GetNestedQuery(Rule, stemquery);
                return Rule.Operator == PrinoVex.Forensic.Common.Operator.Equal ? stemquery : !stemquery;
            }
            else
            {
                // IsVerbatim makes NEST send the match query even when it would count as
                // conditionless, for example with an empty Value, so the clause is never silently
                // dropped.
                QueryContainer stemquery = new Nest.MatchQuery
                {
                    Field = Rule.Field + ".stemmed",
                    Query = Rule.Value,
                    IsVerbatim = true
                };
                Rule.FieldToHighlight = Rule.Field + ".stemmed";
                if (Rule.IsNestedField)
                    stemquery = GetNestedQuery(Rule, stemquery);
                return Rule.Operator == PrinoVex.Forensic.Common.Operator.Contains ? stemquery : !stemquery;
            }
        }

        /// <summary>
        /// Handles processing the filter and returns a ES type regex query
        /// </summary>
        /// <param name="Rule">The search criteria</param>
        /// <returns>The Elastic Search Query</returns>
        private QueryContainer GetRegxQuery(Rule Rule)
        {
            // Value is used as the engine's regexp pattern without change; each regexp has to
            // match a whole indexed term.
            if (Operator.Contains > Rule.Operator || Operator.NotContains < Rule.Operator)
            {
                if (!string.IsNullOrEmpty(Rule.Field))
                {
                    QueryContainer regxquery = new Nest.RegexpQuery { Field = Rule.Field, Value = Rule.Value };

                    if (Rule.IsNestedField)
                        regxquery = GetNestedQuery(Rule, regxquery);
                    return Rule.Operator == Operator.Equal ? regxquery : !regxquery;
                }
                else
                {
                    // One regexp is built per default field and they are OR-ed. foreach enumerates
                    // RegexSearch.Fields directly, so that list must not be null.
                    List<QueryContainer> queryies = new List<QueryContainer>();
                    foreach (string field in DefaultSearchFields.RegexSearch.Fields)
                    {
                        Nest.RegexpQuery localquery = new Nest.RegexpQuery
                        {
                            Field = field,
                            Value = Rule.Value
                        };
                        queryies.Add(localquery);
                    }
                    // Nested regexps are appended to the same should list as the flat ones, so one
                    // matching clause of either kind is enough.
                    if (DefaultSearchFields.RegexSearch.AdditionalNestedFields != null)
                    {
                        foreach (string _Field in DefaultSearchFields.RegexSearch.AdditionalNestedFields)
                        {
                            QueryContainer regxquery = new Nest.RegexpQuery { Field = _Field, Value = Rule.Value };
                            string path = _Field.Split('.')[0];
                            regxquery = GetNestedQuery(path, $"{_Field}{NestedUniqueIdentifier++}", regxquery);
                            queryies.Add(regxquery);
                        }
                        return Rule.Operator == Operator.Equal ? (QueryContainer)new BoolQuery { Should = queryies } : !new BoolQuery { Should = queryies };
                    }
                    return Rule.Operator == Operator.Equal ? (QueryContainer)new BoolQuery { Should = queryies } : !new BoolQuery { Should = queryies };
                }
            }
            else
            {
                // Contains keeps the regexp on the edge_ngrammed subfield. NotContains and any
                // operator between them negate it.
                QueryContainer regxquery = new Nest.RegexpQuery
                {
                    Field = Rule.Field + ".edge_ngrammed",
                    Value = Rule.Value
                };
                Rule.FieldToHighlight = Rule.Field + ".edge_ngrammed";
                if (Rule.IsNestedField)
                    regxquery = GetNestedQuery(Rule, regxquery);
                return Rule.Operator == PrinoVex.Forensic.Common.Operator.Contains ? regxquery : !regxquery;
            }
        }

        /// <summary>
        /// Handles processing the filter, and returns the ES WildCard Query
        /// </summary>
        /// <param name="Rule">The search criteria</param>
        /// <returns>Elastic Search Query</returns>
        private QueryContainer GetWildcardQuery(Rule Rule)
        {
            // This uses the same enum-order split as the other builders.
            if (PrinoVex.Forensic.Common.Operator.Contains > Rule.Operator || PrinoVex.Forensic.Common.Operator.NotContains < Rule.Operator)
            {
                // Any non-Contains operator except EndsWith falls into the default-field or
                // explicit-field wildcard. EndsWith drops out to the suffix match below.
                if (PrinoVex.Forensic.Common.Operator.EndsWith != Rule.Operator)
                {
                    if (string.IsNullOrEmpty(Rule.Field))
                    {
                        // query_string parses Value with its own syntax, so characters such as ':'
                        // or words like AND change its meaning. AnalyzeWildcard lets the analyzer
                        // also process terms that contain * or ?.
                        QueryContainer wildcardquery = new QueryStringQuery
                        {
                            Fields = DefaultSearchFields.WildcardSearch.Fields,
                            Query = Rule.Value,
                            AnalyzeWildcard = true
                        };
                        if (DefaultSearchFields.WildcardSearch.AdditionalNestedFields != null)
                        {
                            List<QueryContainer> list = new List<QueryContainer>();
                            foreach (string _Field in DefaultSearchFields.WildcardSearch.AdditionalNestedFields)
                            {
                                QueryContainer multiquery = new QueryStringQuery
                                {
                                    Fields = _Field,
                                    Query = Rule.Value,
                                    AnalyzeWildcard = true
                                };
                                string nestedPath = _Field.Split('.')[0];
                                multiquery = GetNestedQuery(nestedPath, $"{_Field}{NestedUniqueIdentifier++}", multiquery);
                                list.Add(multiquery);
                            }
                            list.Add(wildcardquery);
                            return Rule.Operator == Operator.Equal ? (QueryContainer)new BoolQuery { Should = list } : !new BoolQuery { Should = list };
                        }
                        else
                        {
                            return Rule.Operator == Operator.Equal ? wildcardquery : !wildcardquery;
                        }
                    }
                    else
                    {
                        // Value is the whole pattern and no '*' is added. "abc" matches only the
                        // exact term "abc" in any letter case, while "abc*" matches terms that
                        // start with it.
                        QueryContainer wildcardquery = new Nest.WildcardQuery
                        {
                            Field = Rule.Field,
                            Value = Rule.Value,
                            CaseInsensitive = true
                        };
                        if (Rule.IsNestedField)
                            wildcardquery = GetNestedQuery(Rule, wildcardquery);
                        return Rule.Operator == Operator.Equal ? wildcardquery : !wildcardquery;
                    }
                }
                // The EndsWith suffix match puts '*' before Value, so "report.pdf" becomes the
                // pattern "*report.pdf" on the not_analyzed subfield. It is never negated or
                // nested-wrapped here; GetQueryForText's EndsWith case adds the nested wrap.
                Rule.FieldToHighlight = Rule.Field + ".not_analyzed";
                return new Nest.WildcardQuery
                {
                    Field = Rule.Field + ".not_analyzed",
                    Value = "*" + Rule.Value,
                    CaseInsensitive = true
                };
            }
            else
            {
                // Contains keeps the pattern as given on the edge_ngrammed subfield. NotContains
                // and any operator between them negate it.
                QueryContainer wildcardquery = new Nest.WildcardQuery
                {
                    Field = Rule.Field + ".edge_ngrammed",
                    Value = Rule.Value,
                    CaseInsensitive = true
                };
                Rule.FieldToHighlight = Rule.Field + ".edge_ngrammed";
                if (Rule.IsNestedField)
                    wildcardquery = GetNestedQuery(Rule, wildcardquery);
                return Rule.Operator == PrinoVex.Forensic.Common.Operator.Contains ? wildcardquery : !wildcardquery;
            }
        }

        /// <summary>
        /// The inner-hit name is the rule's Value, with a suffix when an earlier nested rule of
        /// this builder took that name.
        /// </summary>
        private QueryContainer GetNestedQuery(Rule Rule, QueryContainer QueryToNest)
        {
            // Max scoring gives the parent document the highest score among its matching
            // sub-records. IsVerbatim keeps the nested clause even when NEST would consider it
            // conditionless.
            return new NestedQuery
            {
                ScoreMode = NestedScoreMode.Max,
                Path = Rule.Field.Split('.')[0],
                InnerHits = new InnerHits { Name = InnerHitsName(Rule) },
                Query = QueryToNest,
                IsVerbatim = true
            };
        }
        /// <summary>
        /// A nested rule's inner hits are named by its Value, as the attachment lookups read them.
        /// A repeated Value takes the NestedUniqueIdentifier suffix, as the search engine refuses a
        /// query with two inner hits of one name.
        /// </summary>
        private string InnerHitsName(Rule Rule) => NestedRuleInnerHitsNames.Add(Rule.Value) ? Rule.Value : $"{Rule.Value}{NestedUniqueIdentifier++}";
        /// <summary>
        /// Default-field loops call this overload with their own path and a counter-suffixed name.
        /// Those names are not added to NestedRuleInnerHitsNames.
        /// </summary>
        private QueryContainer GetNestedQuery(string Path, string InnerHitsName, QueryContainer QueryToNest)
        {
            return new NestedQuery
            {
                ScoreMode = NestedScoreMode.Max,
                Path = Path,
                InnerHits = new InnerHits { Name = InnerHitsName },
                Query = QueryToNest,
                IsVerbatim = true
            };
        }
        /// <summary>
        /// For a comma-separated Value this wraps a terms query, and otherwise a match query, under
        /// the nested path of Rule.Field. Unlike the other overloads, it does not set IsVerbatim.
        /// </summary>
        private QueryContainer GetNestedQuery(Rule Rule)
        {
            if (Rule.Value.Contains(','))
            {
                // Split keeps spaces and empty pieces, so "a, b" gives "a" and " b", and "a,"
                // gives "a" and an empty string.
                var values = Rule.Value.Split(',').ToList();
                var termquery = new TermsQuery { Field = Rule.Field, Terms = values };
                return new NestedQuery
                {
                    ScoreMode = NestedScoreMode.Max,
                    Path = Rule.Field.Split('.')[0],
                    InnerHits = new InnerHits { Name = InnerHitsName(Rule) },
                    Query = termquery
                };
            }
            else
            {
                var queryToNest = new MatchQuery { Field = Rule.Field, Query = Rule.Value };
                return new NestedQuery
                {
                    ScoreMode = NestedScoreMode.Max,
                    Path = Rule.Field.Split('.')[0],
                    InnerHits = new InnerHits { Name = InnerHitsName(Rule) },
                    Query = queryToNest
                };
            }
        }
        /// <summary>
        /// Builds exact-value term or terms queries on Rule.Field. Operator and IsNestedField are
        /// not read, so the result is never negated or nested.
        /// </summary>
        public QueryContainer GetTermsQuery(Rule Rule)
        {
            if (Rule.Value.Contains(','))
            {
                // "x,y" becomes terms ["x", "y"], which matches a document holding either value. A
                // value without a comma becomes a single term query.
                var values = Rule.Value.Split(',').ToList();
                return new TermsQuery { Field = Rule.Field, Terms = values };
            }
            else
            {
                return new TermQuery
                {
                    Field = Rule.Field,
                    Value = Rule.Value
                };
            }
        }

        private QueryContainer GetQueryForText(Rule Rule)
        {
            // Operators not listed fall into default. There, a value wrapped in double quotes
            // becomes a phrase search, and anything else a multi-match. Then the whole thing is
            // negated unless the operator is Equal.
            switch (Rule.Operator)
            {
                default:

                    // A value that is one lone double quote passes both tests, because the same
                    // character is its first and last, so it also goes to GetPhraseQuery.
                    QueryContainer textQuery = Rule.Value.StartsWith("\"") && Rule.Value.EndsWith("\"")

                        ? GetPhraseQuery(Rule)
                        : GetMultimatchQuery(Rule);

                    // This wrap uses Rule.Field's first segment even when the inner query was
                    // built from the defaults.
                    if (Rule.IsNestedField) textQuery = GetNestedQuery(Rule, textQuery);

                    return Rule.Operator == Common.Operator.Equal ? textQuery : !textQuery;
                case Common.Operator.Contains:
                case Common.Operator.NotContains:

                    // Slop 0 requires the tokens to appear adjacent and in the given order within
                    // the edge_ngrammed subfield.
                    QueryContainer containsQuery = new MultiMatchQuery
                    {
                        Fields = Rule.Field + ".edge_ngrammed",
                        Query = Rule.Value,
                        Type = TextQueryType.Phrase,
                        Slop = 0
                    };

                    Rule.FieldToHighlight = Rule.Field + ".edge_ngrammed";

                    if (Rule.IsNestedField)
                        containsQuery = GetNestedQuery(Rule, containsQuery);

                    return Rule.Operator == Common.Operator.Contains ? containsQuery : !containsQuery;

                case Common.Operator.StartsWith:

                    // StartsWith has no negated form and always returns the positive prefix match.
                    QueryContainer prefixQuery = new MatchPhrasePrefixQuery
                    {
                        Field = Rule.Field + ".not_analyzed",
                        Query = Rule.Value
                    };

                    Rule.FieldToHighlight = Rule.Field + ".not_analyzed";

                    if (Rule.IsNestedField)
                        prefixQuery = GetNestedQuery(Rule, prefixQuery);

                    return prefixQuery;

                case Common.Operator.EndsWith:

                    // This reuses the wildcard builder, and which of its branches serves EndsWith
                    // follows from where EndsWith sits in the Operator enum.
                    QueryContainer suffixQuery = GetWildcardQuery(Rule);

                    if (Rule.IsNestedField)
                        suffixQuery = GetNestedQuery(Rule, suffixQuery);

                    return suffixQuery;

                case Common.Operator.IsNotEmpty:
                case Common.Operator.IsEmpty:

                    // missingQuery matches a document when the not_analyzed value is an empty
                    // string or the field does not exist.
                    List<QueryContainer> list = new List<QueryContainer>();

                    QueryContainer emptyValueQuery = new MatchQuery
                    {
                        Field = Rule.Field + ".not_analyzed",
                        Query = "",
                        IsVerbatim = true
                    };

                    Rule.FieldToHighlight = Rule.Field + ".not_analyzed";

                    list.Add(emptyValueQuery);

                    // A negated exists clause matches documents that have no indexed value for the
                    // field.
                    QueryContainer noFieldQuery = !new ExistsQuery { Field = Rule.Field, IsVerbatim = true };

                    list.Add(noFieldQuery);

                    QueryContainer missingQuery = new BoolQuery { Should = list };

                    // Value must parse as "true" or "false", in any letter case, or a
                    // FormatException is thrown. IsNotEmpty with false behaves the same as
                    // IsEmpty with true.
                    bool parseBoolean = bool.Parse(Rule.Value);

                    // For example, IsNotEmpty with "true" gives !missing (documents with a value),
                    // and IsEmpty with "true" gives missing. A "false" value swaps each result.
                    if (Rule.Operator == Common.Operator.IsNotEmpty)
                    {
                        return parseBoolean ? !missingQuery : missingQuery;
                    }

                    return parseBoolean ? missingQuery : !missingQuery;
            }
        }

        private QueryContainer GetQueryForDateRange(Rule Rule)
        {
            // The token is replaced in the rule itself, so a later pass over the same rule sees
            // the concrete date instead of the token.
            var isFromCtDate = Rule.Value == "__#CURRENT_DATE__";
            if (isFromCtDate)
                Rule.Value = DateTime.Now.ToString("yyyy-MM-dd");
            var isToCtDate = Rule.ValueTo == "__#CURRENT_DATE__";
            if (isToCtDate)
                Rule.ValueTo = DateTime.Now.ToString("yyyy-MM-dd");
            QueryContainer query;

            // DateMath.FromString also accepts date-math expressions, not only literal dates, and
            // hands them to the engine to resolve.
            switch (Rule.Operator)
            {

                case Operator.GreaterThan:
                    query = new DateRangeQuery
                    {
                        Field = Rule.Field,
                        GreaterThan = DateMath.FromString(Rule.Value)
                    };
                    break;
                case Operator.GreaterThanEqual:
                    query = new DateRangeQuery
                    {
                        Field = Rule.Field,
                        GreaterThanOrEqualTo = DateMath.FromString(Rule.Value)

                    };
                    break;
                case Operator.LessThan:
                    query = new DateRangeQuery
                    {
                        Field = Rule.Field,
                        LessThan = DateMath.FromString(Rule.Value)
                    };
                    break;
                case Operator.LessThanEqual:
                    query = new DateRangeQuery
                    {
                        Field = Rule.Field,
                        LessThanOrEqualTo = DateMath.FromString(Rule.Value)
                    };
                    break;
                case Operator.Between:
                    QueryContainer fromQuery = new DateRangeQuery
                    {
                        Field = Rule.Field,
                        GreaterThanOrEqualTo = DateMath.FromString(Rule.Value)
                    };
                    QueryContainer toQuery = new DateRangeQuery
                    {
                        Field = Rule.Field,
                        LessThanOrEqualTo = DateMath.FromString(Rule.ValueTo)
                    };
                    // NEST's && merges the two ranges into one bool must, so both bounds are
                    // inclusive.
                    query = fromQuery && toQuery;
                    break;
                case Operator.NotBetween:
                    QueryContainer beforeQuery = new DateRangeQuery
                    {
                        Field = Rule.Field,
                        LessThan = DateMath.FromString(Rule.Value)
                    };
                    QueryContainer afterQuery = new DateRangeQuery
                    {
                        Field = Rule.Field,
                        GreaterThan = DateMath.FromString(Rule.ValueTo)
                    };
                    // NEST's || puts the two strict ranges in a bool should, so a date equal to
                    // either bound matches neither.
                    query = beforeQuery || afterQuery;
                    break;
                // Any other operator, Equal included, is an exact date match through an inclusive
                // range from Value to Value. All operators except Equal negate it.
                default:
                    QueryContainer onDateQuery = new DateRangeQuery
                    {
                        Field = Rule.Field,
                        GreaterThanOrEqualTo = DateMath.FromString(Rule.Value),
                        LessThanOrEqualTo = DateMath.FromString(Rule.Value)
                    };
                    query = Rule.Operator == Common.Operator.Equal ? onDateQuery : !onDateQuery;
                    break;
            }
            return query;
        }

        /// <summary>
        /// long.Parse throws FormatException for values such as "1.5" or "abc", and
        /// OverflowException for values outside the long range. ValueTo is parsed only for Between
        /// and NotBetween.
        /// </summary>
        private QueryContainer GetQueryForNumberRange(Rule Rule)
        {
            QueryContainer query;

            switch (Rule.Operator)
            {
                case Operator.GreaterThan:
                    QueryContainer greaterThanQuery = new LongRangeQuery
                    {
                        Field = Rule.Field,
                        GreaterThan = new long?(long.Parse(Rule.Value))
                    };
                    query = greaterThanQuery;
                    break;
                case Operator.GreaterThanEqual:
                    QueryContainer greaterThanOrEqualQuery = new LongRangeQuery
                    {
                        Field = Rule.Field,
                        GreaterThanOrEqualTo = new long?(long.Parse(Rule.Value))
                    };
                    query = greaterThanOrEqualQuery;
                    break;
                case Operator.LessThan:
                    QueryContainer lessThanQuery = new LongRangeQuery
                    {
                        Field = Rule.Field,
                        LessThan = new long?(long.Parse(Rule.Value))
                    };
                    query = lessThanQuery;
                    break;
                case Operator.LessThanEqual:
                    QueryContainer lessThanOrEqualQuery = new LongRangeQuery
                    {
                        Field = Rule.Field,
                        LessThanOrEqualTo = new long?(long.Parse(Rule.Value))
                    };
                    query = lessThanOrEqualQuery;
                    break;
                // For example, Value "10" and ValueTo "20" build gte 10 and lte 20, so both 10 and
                // 20 match.
                case Operator.Between:
                    QueryContainer fromQuery = new LongRangeQuery
                    {
                        Field = Rule.Field,
                        GreaterThanOrEqualTo = new long?(long.Parse(Rule.Value))
                    };
                    QueryContainer toQuery = new LongRangeQuery
                    {
                        Field = Rule.Field,
                        LessThanOrEqualTo = new long?(long.Parse(Rule.ValueTo))
                    };
                    query = fromQuery && toQuery;
                    break;
                // As in the date version, the bounds themselves belong to Between, not NotBetween.
                case Operator.NotBetween:
                    QueryContainer belowQuery = new LongRangeQuery
                    {
                        Field = Rule.Field,
                        LessThan = new long?(long.Parse(Rule.Value))
                    };
                    QueryContainer aboveQuery = new LongRangeQuery
                    {
                        Field = Rule.Field,
                        GreaterThan = new long?(long.Parse(Rule.ValueTo))
                    };
                    // With the same 10 and 20, this matches values below 10 or above 20.
                    query = belowQuery || aboveQuery;
                    break;
                default:
                    // The parsed long is sent as an exact term. For example, Value "42" with Equal
                    // keeps term 42, and any other operator wraps it in must_not.
                    QueryContainer termQuery = new TermQuery
                    {
                        Field = Rule.Field,
                        Value = long.Parse(Rule.Value)
                    };
                    QueryContainer equalQuery = termQuery;
                    query = Rule.Operator != Operator.Equal ? !equalQuery : equalQuery;
                    break;
            }
            return query;
        }

        /// <summary>
        /// Value must be "true" or "false". Any operator other than Equal negates the term.
        /// </summary>
        private QueryContainer GetQueryForBoolean(Rule Rule)
        {
            // bool.Parse accepts "true" or "false" in any letter case and throws FormatException
            // for anything else, including null.
            QueryContainer queryContainer = new TermQuery
            {
                Field = Rule.Field,
                Value = bool.Parse(Rule.Value)
            };
            return Rule.Operator == PrinoVex.Forensic.Common.Operator.Equal ? queryContainer : !queryContainer;
        }

    }


}
