using System.Collections.Generic;

namespace PrinoVex.Forensic.Indexer
{
    /// <summary>
    /// list of filters for TDigest analyzer
    /// </summary>
    public class AnalyzerFilter
    {
        public List<string> TokenFilters {get;set;}
        public List<string> CharFilters { get; set; }
        public List<string> StemmingTokenFilters { get; set; }

        /// <summary>
        /// Constructor to initialize the variable
        /// </summary>
        public AnalyzerFilter()
        {
            // All three lists start empty rather than null, so callers can add filters without
            // null checks.
            TokenFilters = new List<string>();
            CharFilters = new List<string>();
            StemmingTokenFilters = new List<string>();
        }
    }
}
