/*
 * Holds one page of a query's results together with its paging details. It is built either by
 * running the query or, for JSON, from items and paging info that are already separated.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using PrinoVex.Forensic.Common;

namespace PrinoVex.Forensic.DataProvider.Paging
{
public class PagedList<T> : IPagedList<T>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly List<T> m_Items;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly PagingInfo m_Pages;

        [MethodImpl(MethodImplOptions.NoInlining)]
public PagedList(IQueryable<T> source, PagingParams pagingParams)
        {
            // Count runs as its own query, so the source is evaluated twice: once for the total
            // and once for the page.
            var totalCount = 0;
            if (source != null)
                totalCount = source.Count();
            // A page size below 1 turns paging off and returns every row. Otherwise, for example,
            // size 20 and page 3 skip 40 rows and take rows 41 to 60.
            if (pagingParams.PageSize < 1)
                m_Items = source.ToList();
            else
            {
                m_Items = source
                    .Skip(pagingParams.PageSize * (pagingParams.PageNumber - 1)).Take(pagingParams.PageSize)
                    .ToList();
            }
            m_Pages = new PagingInfo(totalCount, pagingParams.PageNumber, pagingParams.PageSize);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [JsonConstructor]
        public PagedList(List<T> Items, PagingInfo Pages)
        {
            m_Items = Items;
            m_Pages = Pages;
        }

        [JsonProperty]
        public List<T> Items { [MethodImpl(MethodImplOptions.NoInlining)]get => m_Items; }

        [JsonProperty]
        public PagingInfo Pages { [MethodImpl(MethodImplOptions.NoInlining)]get => m_Pages; }
    }
}
