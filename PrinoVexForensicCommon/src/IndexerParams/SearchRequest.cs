/*
 * Describes a paged search: a list of filters, a page index and size, and the target index name.
 * Each filter names a field, a value and a search type, with an integer slop. It also carries a
 * Conjuntion that defaults to None, and its search type defaults to Fuzzy when not set.
 */
using System.Collections.Generic;

namespace PrinoVex.Forensic.Common.IndexerParams
{
    public class SearchRequest
    {
        public List<SearchFilter> searchFilters { get; set; }
        public int index { get; set; }
        public int pageSize { get; set; }
        public string indexName { get; set; }

        public class SearchFilter
        {
            public Conjuntion conjuntion { get; set; }
            public string field { get; set; }
            public string value { get; set; }
            public SearchType searchType { get; set; }
            public int slop { get; set; }
        }


        public class DateSearchFilter : SearchFilter
        {

        }
    }
}
