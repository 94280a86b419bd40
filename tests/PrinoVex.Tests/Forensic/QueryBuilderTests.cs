using System.Collections.Generic;
using System.Linq;
using Elasticsearch.Net;
using Nest;
using Newtonsoft.Json.Linq;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.Indexer;
using Xunit;
using Operator = PrinoVex.Forensic.Common.Operator;
using SearchType = PrinoVex.Forensic.Common.SearchType;

namespace PrinoVex.Tests.Forensic
{
    /// <summary>
    /// Rule groups turned into Elasticsearch queries, compared as the JSON the client sends.
    /// </summary>
    public class QueryBuilderTests
    {
        static readonly DefaultSearchFields Defaults = new DefaultSearchFields
        {
            GeneralSearch = new FieldList { Fields = new[] { "subject", "body" }, AdditionalNestedFields = new[] { "attachments.name" } }
        };

        static string Json(IQueryBuilder builder, RuleGroup group) =>
            new ElasticClient().RequestResponseSerializer.SerializeToString(builder.SetFilter(group).Build(), SerializationFormatting.None);

        static void AssertQuery(string expected, RuleGroup group) =>
            Assert.Equal(JToken.Parse(expected).ToString(), JToken.Parse(Json(new QueryBuilder().SetDefaultSearchFields(Defaults), group)).ToString());

        static RuleGroup Group(Condition condition, bool negate, params Rule[] rules) =>
            new RuleGroup { Condition = condition, NegateCriteria = negate, Rules = new List<Rule>(rules) };

        static Rule Term(string field, string value) => new Rule { Field = field, Value = value, SearchType = SearchType.Terms };

        const string TermA = "{'term':{'a':{'value':'1'}}}", TermB = "{'term':{'b':{'value':'2'}}}";

        [Theory]
        [InlineData(Condition.And, false, "{'bool':{'must':[" + TermA + "," + TermB + "]}}")]
        [InlineData(Condition.Or, false, "{'bool':{'should':[" + TermA + "," + TermB + "]}}")]
        [InlineData(Condition.Not, false, "{'bool':{'must_not':[" + TermA + "," + TermB + "]}}")]
        [InlineData(Condition.And, true, "{'bool':{'must_not':[{'bool':{'must':[" + TermA + "," + TermB + "]}}]}}")]
        public void GroupConditionPicksTheBoolClause(Condition condition, bool negate, string expected)
        {
            AssertQuery(expected, Group(condition, negate, Term("a", "1"), Term("b", "2")));
        }

        [Fact]
        public void ChildGroupsJoinTheParentsClause()
        {
            var group = new RuleGroup
            {
                Condition = Condition.Or,
                Rules = new List<Rule> { Term("a", "1") },
                RuleGroups = new List<RuleGroup> { Group(Condition.And, false, Term("b", "2"), Term("c", "3")), Group(Condition.Not, false, Term("d", "4")) }
            };
            AssertQuery("{'bool':{'should':[" + TermA + ",{'bool':{'must':[" + TermB + ",{'term':{'c':{'value':'3'}}}]}},{'bool':{'must_not':[{'term':{'d':{'value':'4'}}}]}}]}}", group);
        }

        [Theory]
        [InlineData(Operator.Equal, "foo", "{'multi_match':{'fields':['subject'],'query':'foo'}}")]
        [InlineData(Operator.NotEqual, "foo", "{'bool':{'must_not':[{'multi_match':{'fields':['subject'],'query':'foo'}}]}}")]
        [InlineData(Operator.Contains, "foo", "{'multi_match':{'fields':['subject.edge_ngrammed'],'query':'foo','slop':0,'type':'phrase'}}")]
        [InlineData(Operator.NotContains, "foo", "{'bool':{'must_not':[{'multi_match':{'fields':['subject.edge_ngrammed'],'query':'foo','slop':0,'type':'phrase'}}]}}")]
        [InlineData(Operator.StartsWith, "foo", "{'match_phrase_prefix':{'subject.not_analyzed':{'query':'foo'}}}")]
        [InlineData(Operator.EndsWith, "foo", "{'wildcard':{'subject.not_analyzed':{'value':'*foo','case_insensitive':true}}}")]
        [InlineData(Operator.IsEmpty, "true", "{'bool':{'should':[{'match':{'subject.not_analyzed':{'query':''}}},{'bool':{'must_not':[{'exists':{'field':'subject'}}]}}]}}")]
        [InlineData(Operator.IsNotEmpty, "true", "{'bool':{'must_not':[{'bool':{'should':[{'match':{'subject.not_analyzed':{'query':''}}},{'bool':{'must_not':[{'exists':{'field':'subject'}}]}}]}}]}}")]
        public void TextOperatorsPickTheQueryAndSubfield(Operator op, string value, string expected)
        {
            AssertQuery("{'bool':{'must':[" + expected + "]}}", Group(Condition.And, false, new Rule { Field = "subject", Value = value, Operator = op, Type = FieldDataType.String, SearchType = SearchType.General }));
        }

        [Theory]
        [InlineData(FieldDataType.Date, Operator.Between, "2020-01-01", "2020-01-31", "{'bool':{'must':[{'range':{'f':{'gte':'2020-01-01'}}},{'range':{'f':{'lte':'2020-01-31'}}}]}}")]
        [InlineData(FieldDataType.Date, Operator.NotBetween, "2020-01-01", "2020-01-31", "{'bool':{'should':[{'range':{'f':{'lt':'2020-01-01'}}},{'range':{'f':{'gt':'2020-01-31'}}}]}}")]
        [InlineData(FieldDataType.Number, Operator.NotBetween, "10", "20", "{'bool':{'should':[{'range':{'f':{'lt':10}}},{'range':{'f':{'gt':20}}}]}}")]
        [InlineData(FieldDataType.Number, Operator.GreaterThanEqual, "10", null, "{'range':{'f':{'gte':10}}}")]
        [InlineData(FieldDataType.Number, Operator.NotEqual, "10", null, "{'bool':{'must_not':[{'term':{'f':{'value':10}}}]}}")]
        [InlineData(FieldDataType.Boolean, Operator.Equal, "false", null, "{'term':{'f':{'value':false}}}")]
        public void DatesNumbersAndFlagsBecomeRangesAndTerms(FieldDataType type, Operator op, string value, string valueTo, string expected)
        {
            AssertQuery("{'bool':{'must':[" + expected + "]}}", Group(Condition.And, false, new Rule { Field = "f", Value = value, ValueTo = valueTo, Operator = op, Type = type, SearchType = SearchType.General }));
        }

        [Theory]
        [InlineData(SearchType.Terms, "x,y", "{'terms':{'f':['x','y']}}")]
        [InlineData(SearchType.Regx, "a.*", "{'regexp':{'f':{'value':'a.*'}}}")]
        [InlineData(SearchType.Wildcard, "a*", "{'wildcard':{'f':{'value':'a*','case_insensitive':true}}}")]
        [InlineData(SearchType.Fuzzy, "helo", "{'multi_match':{'fields':['f'],'fuzziness':'AUTO','query':'helo'}}")]
        [InlineData(SearchType.Proximity, "a b", "{'match_phrase':{'f':{'query':'a b','slop':2}}}")]
        public void SearchTypesPickTheQueryKind(SearchType searchType, string value, string expected)
        {
            AssertQuery("{'bool':{'must':[" + expected + "]}}", Group(Condition.And, false, new Rule { Field = "f", Value = value, Slop = 2, SearchType = searchType }));
        }

        /// <summary>
        /// A rule whose operator is not Equal excludes what it matches, whether it names a field or
        /// searches the default ones (nested defaults included); a nested field is searched nested.
        /// </summary>
        [Theory]
        [InlineData(SearchType.Fuzzy, "")]
        [InlineData(SearchType.Proximity, "")]
        [InlineData(SearchType.Stem, "")]
        [InlineData(SearchType.Regx, "")]
        [InlineData(SearchType.Wildcard, "")]
        [InlineData(SearchType.Wildcard, "attachments.name")]
        public void ANegatingOperatorExcludesWhatTheRuleMatches(SearchType searchType, string field)
        {
            var fields = new FieldList { Fields = new[] { "subject" }, AdditionalNestedFields = new[] { "attachments.name" } };
            var builder = new QueryBuilder().SetDefaultSearchFields(new DefaultSearchFields { FuzzySearch = fields, ProximitySearch = fields, StemSearch = fields, RegexSearch = fields, WildcardSearch = fields });

            var excluded = JObject.Parse(Json(builder, Group(Condition.And, false, new Rule { Field = field, Value = "a*", Operator = Operator.NotEqual, SearchType = searchType, IsNestedField = field != "" })))["bool"]["must"][0]["bool"]?["must_not"]?[0];

            Assert.NotNull(excluded);
            Assert.Equal(field != "", excluded["nested"] != null);
        }

        [Fact]
        public void NestedFieldsAndDefaultFieldsNameTheirInnerHits()
        {
            // The attachment lookup reads inner hits under the id it searched for.
            AssertQuery("{'bool':{'must':[{'nested':{'inner_hits':{'name':'att1'},'path':'nAttachments','query':{'multi_match':{'fields':['nAttachments.ID'],'query':'att1'}},'score_mode':'max'}}]}}",
                Group(Condition.And, false, new Rule { Field = "nAttachments.ID", Value = "att1", SearchType = SearchType.General, IsNestedField = true }));

            // A second nested rule with that value takes a suffix: the search engine refuses a
            // query with two inner hits of one name.
            var Twice = JObject.Parse(Json(new QueryBuilder(), Group(Condition.Or, false,
                new Rule { Field = "nAttachments.ID", Value = "att1", SearchType = SearchType.General, IsNestedField = true },
                new Rule { Field = "nAttachments.Name", Value = "att1", SearchType = SearchType.General, IsNestedField = true })));
            Assert.Equal(new[] { "att1", "att10" }, Twice["bool"]["should"].Select(q => (string)q["nested"]["inner_hits"]["name"]));

            // A rule without a field searches the default fields; each nested default gets its own
            // inner-hit name, counted up across the builder's rules.
            string nestedDefault(int n, string value) => "{'nested':{'inner_hits':{'name':'attachments.name" + n + "'},'path':'attachments','query':{'multi_match':{'fields':['attachments.name'],'query':'" + value + "'}},'score_mode':'max'}}";
            string anyField(int n, string value) => "{'bool':{'should':[" + nestedDefault(n, value) + ",{'multi_match':{'fields':['subject','body'],'query':'" + value + "'}}]}}";
            AssertQuery("{'bool':{'should':[" + anyField(0, "hello") + "," + anyField(1, "world") + "]}}",
                Group(Condition.Or, false, new Rule { Field = "", Value = "hello", SearchType = SearchType.General }, new Rule { Field = "", Value = "world", SearchType = SearchType.General }));
        }
    }
}
