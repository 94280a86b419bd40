using System.Collections.Generic;

namespace PrinoVex.Forensic.Common
{
    /// <summary>
    /// Groups nest through RuleGroups, so a tree of conditions may be any depth.
    /// </summary>
    public class RuleGroup
    {
        public long ID { get; set; }

        public Condition Condition { get; set; }

        public bool NegateCriteria { get; set; }

        public IList<Rule> Rules { get; set; }

        public IList<RuleGroup> RuleGroups { get; set; }

        public Aggregation Aggregation { get; set; }
    }
}
