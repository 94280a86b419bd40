using System.Collections.Generic;

namespace PrinoVex.Forensic.Common
{
    /// <summary>
    /// Names the aggregation and holds its type and filters.
    /// </summary>
    public class Aggregation
    {
        ///<summary>
        /// Describes custome name for aggregation
        /// </summary>
        public string Name { get; set; }

        ///<summary>
        /// Describes the types of aggregation available
        ///<para>
        /// Document
        ///</para>
        ///<para>
        /// Item
        ///</para>
        ///</summary>
        public AggregationType AggregationType { get; set; }

        ///<summary>
        /// Describes the aggregation filters
        ///</summary>
        public IList<AggregationFilter> AggregationFilters { get; set; }
    }
}
