/*
 * Holds the total item count, current page and page size of a paged result. From these it derives
 * the number of pages, whether neighbouring pages exist, and their numbers. All values are fixed
 * at construction.
 */
using System;

namespace PrinoVex.Web.PST.DataProvider.Model.Paging
{
    public class Paging
    {

        private readonly int _totalItems;
        private readonly int _pageSize;
        private readonly int _pageNumber;

        public Paging(int totalItems, int pageNumber, int pageSize)
        {
            _totalItems = totalItems;
            _pageNumber = pageNumber;
            _pageSize = pageSize;
        }

        public int TotalItems
        {
            get { return _totalItems; }
        }

        public int CurrentPage
        {
            get { return _pageNumber; }
        }

        public int PageSize
        {
            get { return _pageSize; }
        }

        public int TotalPages
        {
            // Ceiling rounds up a partial last page, e.g. 11 items at size 5 gives 3 pages. A
            // PageSize of 0 means unpaged, so all items form a single page.
            get { return PageSize == 0 ? 1 : (int)Math.Ceiling((double)TotalItems / PageSize); }
        }

        public bool HasPreviousPage
        {
            get { return (CurrentPage > 1); }
        }

        public bool HasNextPage
        {
            // With 11 items at size 5, page 3 has no next page, since TotalPages is 3. With 0
            // items TotalPages is 0, so page 1 has none either.
            get { return (CurrentPage < TotalPages); }
        }

        public int NextPage
        {
            get
            {
                // With no next page this returns 1, not the current page, so on page 3 of 3 it
                // wraps to 1.
                if (!HasNextPage)
                    return 1;
                return CurrentPage + 1;
            }
        }

        public int PreviousPage
        {
            get
            {
                // On page 1 there is no previous page, so this returns 1, the same as the current
                // page.
                if (!HasPreviousPage)
                    return 1;
                return CurrentPage - 1;
            }
        }
    }
}
