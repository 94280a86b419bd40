/*
 * Holds the total count, current page and page size of one result page, and works out the
 * navigation values from those three.
 */
using System;

namespace PrinoVex.Web.FileSystem.DataProvider.Paging
{
    public class Paging
    {
        private readonly int totalItems;
        private readonly int pageNumber;
        private readonly int pageSize;

        public Paging(int totalItems, int pageNumber, int pageSize)
        {
            this.totalItems = totalItems;
            this.pageNumber = pageNumber;
            this.pageSize = pageSize;
        }

        public int TotalItems { get { return this.totalItems; } }
        public int CurrentPage { get { return this.pageNumber; } }
        public int PageSize { get { return this.pageSize; } } 
        /// <summary>
        /// Rounds up so that a partial last page still counts: 11 items at size 5 gives 3 pages.
        /// </summary>
        public int TotalPages { get { return (int)Math.Ceiling((double)TotalItems/PageSize); } }
        public bool HasPreviousPage { get { return CurrentPage > 1; } }
        public bool HasNextPage { get { return CurrentPage < TotalPages; } }
        /// <summary>
        /// With no next page this gives 1 rather than the current page; PreviousPage likewise gives
        /// 1 on the first page.
        /// </summary>
        public int NextPage { get { return HasNextPage ? CurrentPage + 1 : 1; } }
        public int PreviousPage { get { return HasPreviousPage ? CurrentPage - 1 : 1; } }
    }
}
