/*
 * Wraps one page of results together with the Paging data that describes it. The query constructor
 * counts the whole source first, then loads either every item or a single page, and builds Paging
 * from that total. The second constructor pairs an existing list with existing paging data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrinoVex.Web.PST.DataProvider.Repositories;

namespace PrinoVex.Web.PST.DataProvider.Model.Paging
{
        public interface IPagedList<T>
        {
            List<T> Items { get; }
            Paging Pages { get; }
        }

        public class PagedList<T> : IPagedList<T>
        {
            private readonly List<T> _items;
            private readonly Paging _pages;
            public PagedList(IQueryable<T> source, PagingParams pagingParams)
            {
                int count = 0;
                if (source != null)
                {
                    // The count covers the whole query, not just the page, so the source is
                    // queried twice: once for the total and once for the items.
                    count = source.Count();
                }

                // A page size below 1 loads every item unpaged.
                if (pagingParams.PageSize < 1)
                    _items = source.ToList();
                else
                    _items = source.Skip(pagingParams.PageSize * (pagingParams.PageNumber - 1))
                            .Take(pagingParams.PageSize).ToList();
                _pages = new Paging(count, pagingParams.PageNumber, pagingParams.PageSize);
            }

            public PagedList(List<T> Items, Paging Pages)
            {
                _items = Items;
                _pages = Pages;
            }

            public List<T> Items
            {
                get { return _items; }
            }

            public Paging Pages
            {
                get { return _pages; }
            }
        }
    
}
