using System.Collections.Generic;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.Indexer;
using Xunit;

namespace PrinoVex.Tests.Forensic
{
    public class RuleGroupToTextTranslatorTests
    {
        [Fact]
        public void GroupsComeFirstInParenthesesJoinedByTheCondition()
        {
            var group = new RuleGroup
            {
                Condition = Condition.And,
                Rules = new List<Rule>
                {
                    new Rule { Index = IndexNames.Mails, Field = "subject", Operator = Operator.Contains, Value = "invoice" },
                    new Rule { Field = "", Operator = Operator.Equal, Value = "x" },
                },
                RuleGroups = new List<RuleGroup>
                {
                    new RuleGroup
                    {
                        Condition = Condition.Or,
                        NegateCriteria = true,
                        Rules = new List<Rule>
                        {
                            new Rule { Field = "size", Operator = Operator.Between, Value = "1", ValueTo = "5" },
                            new Rule { Field = "sent", Operator = Operator.GreaterThan, Value = "2020" },
                        }
                    },
                    new RuleGroup { Condition = Condition.Not, Rules = new List<Rule> { new Rule { Field = "a", Operator = Operator.NotEqual, Value = "b" } } }
                }
            };

            Assert.Equal("NOT (size Between 1 and 5 OR sent GreaterThan 2020) AND (a NotEqual b) AND MAILS.subject Contains invoice AND [GlobalFields] Equal x",
                new RuleGroupToTextTranslator().Translate(group));
        }
    }
}
