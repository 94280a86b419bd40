/*
 * Cuts a query result down to one page and keeps the numbers a caller needs to navigate it.
 * PagedList counts the whole source first. It then either takes every item or skips to the
 * requested page, and wraps the count and the request in a Paging object. Paging works out the
 * total pages and the next and previous page numbers from those three values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrinoVex.Web.MBOX.DataProvider.Model.Paging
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

        public int TotalItems
        {
            get { return totalItems; }
        }
        public int CurrentPage
        {
            get { return pageNumber; }
        }
        public int PageSize
        {
            get { return pageSize; }
        }

        /// <summary>
        /// With 11 items and page size 5 this gives 3; a page size of 0 means unpaged, so all
        /// items form a single page.
        /// </summary>
        public int TotalPages
        {
            get { return PageSize == 0 ? 1 : (int)Math.Ceiling(TotalItems / (double)PageSize); }
        }

        public bool HasPreviousPage
        {
            get { return (CurrentPage > 1); }
        }
        public bool HasNextPage
        {
            get { return (CurrentPage < TotalPages); }
        }
        public int NextPage
        {
            get
            {
                if (!this.HasNextPage)
                {
                    // When there is no next page this returns 1, not the current page, so page 3
                    // of 3 gives 1.
                    return 1;
                }
                return (CurrentPage + 1);
            }
        }
        public int PreviousPage
        {
            get
            {
                if (!this.HasPreviousPage)
                {
                    return 1;
                }
                return (CurrentPage - 1);
            }
        }

    }

    public class PagedList<T> : IPagedList<T>
    {
        private readonly List<T> items;
        private readonly Paging paging;

        public PagedList(IQueryable<T> source,   PagingParams pagingParams)
        {
            int totalItems = 0;

            if (source != null)
            {
                // The count is taken before any slicing, so TotalItems covers the full source and
                // not just the returned page.
                totalItems = source.Count();
            }
            
            // A PageSize of 0 or less returns the whole source as one unpaged list.
            if (pagingParams.PageSize < 1)
            {
                this.items = source.ToList();
            }
            else
            {
                // Pages start at 1, so page 3 with size 5 skips 10 items and returns the last 2 of
                // 12.
                this.items = source.Skip(pagingParams.PageSize * (pagingParams.PageNumber - 1)).Take(pagingParams.PageSize).ToList();
            }

            this.paging = new Paging(totalItems, pagingParams.PageNumber, pagingParams.PageSize);
        }



        /// <summary>
        /// Nothing is counted or sliced here, so the caller must keep Items and Pages consistent.
        /// </summary>
        public PagedList(List<T> Items, Paging Pages)
        {
            this.items = Items;
            this.paging = Pages;
        }

        public List<T> Items
        {
            get { return items; }
        }

        public Paging Pages
        {
            get { return paging; }
        }
    }

    public class PagingParams
    {
        /// <summary>
        /// With the defaults, a request gets the first page of five items.
        /// </summary>
        public int PageNumber { get; set; } = 1;
        public int PageSize { get; set; } = 5;
    }
}
