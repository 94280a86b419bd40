namespace PrinoVex.Forensic.Common
{
    /// <summary>
    /// Operator is free text and is not checked here against any enum.
    /// </summary>
    public class AggregationFilter
    {
        /// <summary>
        /// Describes custome name for aggregation response.
        /// EX: Invalide... , Ready for ... , Hold ...
        /// </summary>
        public string FilterName { get; set; }

        ///<summary>
        /// Describes the types of Logical evaluation
        ///<para>
        /// Equals
        ///</para>
        ///<para>
        /// Contains
        ///</para>
        ///<para>
        /// StartsWith
        ///</para>
        ///<para>
        /// EndsWith
        ///</para>
        ///<para>
        /// And Many More!
        ///</para>
        ///<para>
        /// To Explore take look at RuleOperator enum
        ///</para>
        ///</summary>
        public string Operator { get; set; }

        /// <summary>
        /// Refers to Field to be pertained to aggreate values for ex: CustdianName,
        /// </summary>
        public string Field { get; set; }

        /// <summary>
        /// Refers to Values to be pertained to aggreate values
        /// </summary>
        public string Value { get; set; }
    }
}
