/*
 * Holds a page position and derives page counts and neighbouring page numbers from the item total
 * and page size. NextPageUrl and PreviousPageUrl start empty and are left for callers to fill in.
 */
using System;

namespace PrinoVex.Forensic.Common
{
    public class PagingInfo
    {
        public PagingInfo(int totalItems, int pageNumber, int pageSize)
        {
            NextPageUrl = "";
            PreviousPageUrl = "";
            TotalItems = totalItems;
            PageNumber = pageNumber;
            PageSize = pageSize;
        }

        public int TotalItems { get; }

        public int PageNumber { get; }

        public int PageSize { get; }

        /// <summary>
        /// Rounds up, e.g. 45 items at 10 per page gives ceil(4.5) = 5 pages.
        /// </summary>
        public int TotalPages { get { return (int)Math.Ceiling((double)TotalItems / (double)PageSize); } }

        public bool HasPreviousPage { get { return PageNumber > 1; } }

        public bool HasNextPage { get { return PageNumber < TotalPages; } }

        /// <summary>
        /// Wraps to 1 when there is no next page, e.g. page 5 of 5 returns 1, not 6.
        /// </summary>
        public int NextPage { get { return HasNextPage ? PageNumber + 1 : 1;} }

        public int PreviousPage { get { return HasPreviousPage ? PageNumber -  1 : 1; } }

        public string NextPageUrl { get; set; }

        public string PreviousPageUrl { get; set; }
    }
}
