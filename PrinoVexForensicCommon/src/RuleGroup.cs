/*
 * Describes one node in a tree of rule groups, each holding its own rules, condition, negation
 * flag and optional aggregation.
 */
using System.Collections.Generic;

namespace PrinoVex.Forensic.Common
{
    public class RuleGroup
    {
        public long ID { get; set; }

        public Condition Condition { get; set; }

        public bool NegateCriteria { get; set; }

        public IList<Rule> Rules { get; set; }

        public IList<RuleGroup> RuleGroups { get; set; }

        public Aggregation Aggregation { get; set; }

        /// <summary>
        /// This group followed by every group nested under it, depth first.
        /// </summary>
        public IEnumerable<RuleGroup> Flatten()
        {
            yield return this;
            // Iteration is lazy and pre-order; a group whose RuleGroups is null ends its branch.
            if (RuleGroups == null) yield break;
            foreach (var child in RuleGroups)
                foreach (var group in child.Flatten())
                    yield return group;
        }
    }
}
