/*
 * PageNumber defaults to 1 and PageSize to 0, which PagedList treats as no paging.
 */
namespace PrinoVex.Web.DataProvider.Paging
{
    public class PagingParams
    {
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public PagingParams() : base()
        {
            PageNumber = 1;
        }
    }
}
