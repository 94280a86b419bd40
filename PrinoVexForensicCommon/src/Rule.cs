namespace PrinoVex.Forensic.Common
{
    /// <summary>
    /// One condition of a RuleGroup: a field, an operator and a value, searched the way SearchType
    /// says. An empty Field stands for the default search fields of the index.
    /// </summary>
    public class Rule
    {
        public long ID { get; set; }

        /// <summary>
        /// The index the rule belongs to; null when the rule applies to whatever index is searched.
        /// </summary>
        public IndexNames? Index { get; set; }

        public string Field { get; set; }

        /// <summary>
        /// True when Field lies inside a nested object, so the query is wrapped in a nested query
        /// on the path before the first dot.
        /// </summary>
        public bool IsNestedField { get; set; }

        public FieldDataType Type { get; set; }

        public SearchType SearchType { get; set; }

        public Operator Operator { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// Upper bound of Between and NotBetween.
        /// </summary>
        public string ValueTo { get; set; }

        /// <summary>
        /// How far apart the terms of a proximity search may be.
        /// </summary>
        public int? Slop { get; set; }

        /// <summary>
        /// The field the highlighter marks; the query builder sets it to the subfield it searched.
        /// </summary>
        public string FieldToHighlight { get; set; }
    }
}
