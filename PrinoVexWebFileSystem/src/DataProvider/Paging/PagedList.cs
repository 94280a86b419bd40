/*
 * Counts every matching row of a query, then fetches one page of them and pairs that page with a
 * Paging summary built from the count and the paging parameters.
 */
using System.Collections.Generic;
using System.Linq;

namespace PrinoVex.Web.FileSystem.DataProvider.Paging
{
    public class PagedList<T> : IPagedList<T>
    {
        private readonly List<T> items;
        private readonly Paging pages;
        public PagedList(IQueryable<T> source, PagingParams pagingParams)
        {
            int totalItems=0;
            if (source != null)
            {
                totalItems = source.Count();
            }
                
            // A PageSize of zero or less returns every row; otherwise page 2 at size 5 skips 5
            // rows and takes the next 5.
            if (pagingParams.PageSize < 1)
            {
                // return all               
                items = source.ToList();
            }
            else
            {
                // setup paging
                items = source.Skip(pagingParams.PageSize * (pagingParams.PageNumber - 1))
                              .Take(pagingParams.PageSize).ToList();
            }
            // The summary holds the full count, not the length of this page, so TotalPages covers
            // every match.
            pages= new Paging(totalItems, pagingParams.PageNumber, pagingParams.PageSize);
        }

        /// <summary>
        /// Pairs a page and summary that were already fetched, without running any query.
        /// </summary>
        public PagedList(List<T> Items, Paging Pages)
        {
            items = Items;
            pages = Pages;
        }

        public List<T> Items { get { return this.items; } }
        public Paging Pages { get { return this.pages; } }
    }
}
