/*
 * Holds one page of query results together with its Paging metadata. The first constructor counts
 * the full source before slicing it, so TotalItems covers every row rather than only the page. The
 * second constructor wraps items and paging that have already been built.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrinoVex.Web.DataProvider.Paging
{
    public class PagedList<T>
    {
        private readonly List<T> _items;
        private readonly Paging _pages;
        public PagedList(IQueryable<T> source, PagingParams pagingParams)
        {
            int totalItems = 0;
            if (source != null)
            {
                totalItems = source.Count();
            }
            // A PageSize of 0, which is the PagingParams default, or a negative size returns every
            // row unpaged.
            if (pagingParams.PageSize < 1)
            {
                this._items = source.ToList();
            }
            else
            {
                // For PageNumber 3 and PageSize 10, this skips 20 rows and takes rows 21 to 30.
                this._items = source.Skip(pagingParams.PageSize * (pagingParams.PageNumber - 1))
                    .Take(pagingParams.PageSize).ToList();
            }
            this._pages = new Paging(totalItems, pagingParams.PageNumber, pagingParams.PageSize);
        }
        public PagedList(List<T> Items, Paging Pages)
        {
            this._items = Items;
            this._pages = Pages;
        }
        public List<T> Items
        {
            get
            {
                return _items;
            }

        }
        public Paging Pages
        {
            get
            {
                return _pages;
            }

        }
    }
}
