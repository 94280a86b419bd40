/*
 * Holds search, sort and filter settings; SearchText and SortBy start as empty strings, while
 * FilterQuery starts null and Descending starts false.
 */
namespace PrinoVex.Web.DataProvider.Paging
{
    public class FilterParams
    {
        public string SearchText { get; set; }
        public string SortBy { get; set; }
        public bool Descending { get; set; }
        public string FilterQuery { get; set; }
        public FilterParams()
        {
            SearchText = "";
            SortBy = "";
        }
    }
}
