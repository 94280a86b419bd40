/*
 * Carries the requested page number and size. When a caller sets neither, they default to page 1
 * with 5 items.
 */
namespace PrinoVex.Web.PST.DataProvider.Model.Paging
{
        public class PagingParams
        {
            public int PageNumber { get; set; }
            public int PageSize { get; set; }
            public PagingParams()
            {
                #region Constructor
                PageNumber = 1;
                PageSize = 5;
                #endregion

            }
        }
}
