/*
 * Derives page navigation values from a total item count, a page number and a page size fixed at
 * construction. TotalPages drives HasNextPage, and NextPage and PreviousPage fall back to page 1
 * when there is no such page. The two URL properties start empty and are set only by callers.
 */
using System;

namespace PrinoVex.Web.DataProvider.Paging
{
    public class Paging
    {
        private readonly int _totalItems;
        private readonly int _pageNumber;
        private readonly int _pageSize;
        private string _nextPageUrl = "";
        private string _previousPageUrl = "";

        public Paging(int totalItems, int pageNumber, int pageSize)
        {
            _totalItems = totalItems;
            _pageNumber = pageNumber;
            _pageSize = pageSize;
        }
        public int TotalItems
        {
            get
            {
                return _totalItems;
            }
        }

        public int PageNumber
        {
            get
            {
                return _pageNumber;
            }
        }

        public int PageSize
        {
            get
            {
                return _pageSize;
            }
        }

        public int TotalPages
        {
            get
            {
                // A size below 1 means everything is on one page, so there is 1 page if any items
                // exist and 0 pages otherwise.
                if (PageSize < 1)
                {
                    return TotalItems > 0 ? 1 : 0;
                }
                // The double division rounds a partial page up: for 25 items at size 10,
                // Ceiling(2.5) gives 3 pages.
                return (int)Math.Ceiling(TotalItems / (double)PageSize);
            }
        }

        public bool HasPreviousPage
        {
            get
            {
                return (PageNumber > 1);
            }
        }

        public bool HasNextPage
        {
            get
            {
                return (PageNumber < TotalPages);
            }
        }
        public int NextPage
        {
            get
            {

                // On page 3 of 3, HasNextPage is false, so this returns 1 rather than 4.
                if (!HasNextPage)
                {
                    return 1;
                }
                return PageNumber + 1;
            }
        }
        public int PreviousPage
        {
            get
            {
                // On page 1, this returns 1 rather than 0.
                if (!HasPreviousPage)
                {
                    return 1;
                }
                return PageNumber - 1;
            }
        }
        public string NextPageUrl
        {
            get
            {
                return _nextPageUrl;
            }
            set
            {
                _nextPageUrl = value;
            }
        }
        public string PreviousPageUrl
        {
            get
            {
                return _previousPageUrl;
            }
            set
            {
                _previousPageUrl = value;
            }
        }
    }
}
