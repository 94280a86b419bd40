/*
 * Renders a RuleGroup tree as a readable boolean expression string. Translate hands the root to
 * ProcessRuleGroup. That method recurses into nested groups first, wrapping each in parentheses
 * and prefixing NOT when negated. It then appends each rule as formatted by GetRuleAsString and
 * joins all pieces with the group's upper-cased condition.
 */
using System;
using System.Collections.Generic;
using PrinoVex.Forensic.Common;

namespace PrinoVex.Forensic.Indexer
{
    public class RuleGroupToTextTranslator : RuleGroupTranslatorBase<string>
    {
        public RuleGroupToTextTranslator()
        {
        }

        public override string Translate(RuleGroup RuleGroup)
        {
            return ProcessRuleGroup(RuleGroup);
        }
        #region Private Method

        /// <summary>
        /// Example: a group whose condition prints as AND, holding a negated subgroup with rules a
        /// and b plus a rule c, yields "NOT (a AND b) AND c". Subgroups always come before the
        /// group's own rules.
        /// </summary>
        private string ProcessRuleGroup(RuleGroup RuleGroup)
        {
            List<string> RuleGroupStr = new List<string>();

            string temp;
            if (RuleGroup.RuleGroups != null)
            {
                foreach (RuleGroup g in RuleGroup.RuleGroups)
                {
                    temp = "(" + ProcessRuleGroup(g) + ")";
                    if (g.NegateCriteria)
                        temp = "NOT " + temp;
                    RuleGroupStr.Add(temp);
                }
            }

            if (RuleGroup.Rules != null)
            {
                foreach (Rule r in RuleGroup.Rules)
                    RuleGroupStr.Add(GetRuleAsString(r));
            }

            // A group with no subgroups and no rules joins to an empty string, so an empty nested
            // group appears as "()".
            return String.Join(" " + RuleGroup.Condition.ToString().ToUpper() + " ", RuleGroupStr);
        }

        private string GetRuleAsString(Rule Rule)
        {
            string index = Rule.Index.ToString().ToUpper();
            // The default field name is written back into the Rule, so the caller's object is
            // changed by translating it.
            if (String.IsNullOrEmpty(Rule.Field))
                Rule.Field = "[GlobalFields]";
            switch (Rule.Operator)
            {
                case Operator.Equal:
                case Operator.LessThan:
                case Operator.LessThanEqual:
                case Operator.GreaterThan:
                case Operator.GreaterThanEqual:
                case Operator.NotEqual:
                case Operator.Like:
                case Operator.Contains:
                case Operator.WildCard:
                case Operator.Fuzzy:
                    if (String.IsNullOrEmpty(index))
                        return String.Format("{0} {1} {2}", Rule.Field, Rule.Operator, Rule.Value);
                    else
                        return String.Format("{0}.{1} {2} {3}", index, Rule.Field, Rule.Operator, Rule.Value);

                // Rule.Value is still printed for these operators, even when they take no value.
                case Operator.IsNotEmpty:
                case Operator.IsNotNull:
                    if (String.IsNullOrEmpty(index))
                        return String.Format("{0} {1} {2}", Rule.Field, Rule.Operator, Rule.Value);
                    else
                        return String.Format("{0}.{1} {2} {3}", index, Rule.Field, Rule.Operator, Rule.Value);

                case Operator.Between:
                case Operator.NotBetween:
                    if (String.IsNullOrEmpty(index))
                        return String.Format("{0} {1} {2} and {3}", Rule.Field, Rule.Operator, Rule.Value, Rule.ValueTo);
                    else
                        return String.Format("{0}.{1} {2} {3} and {4}", index, Rule.Field, Rule.Operator, Rule.Value, Rule.ValueTo);

                // Unlisted operators give an empty string, which still takes a slot in the join.
                default:
                    return String.Empty;
            }
        }

        #endregion
    }
}
