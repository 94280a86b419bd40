/*
 * Paging request values, defaulting to the first page with a page size of 0.
 */
namespace PrinoVex.Forensic.Common
{
    public class PagingParams
    {
        public PagingParams()
        {
            PageNumber = 1;
            PageSize = 0;
        }

        public int PageNumber { get; set; }

        public int PageSize { get; set; }
    }
}
