/*
 * Holds one page of Elasticsearch results together with its paging counts. The search constructor
 * sets From and Size from the paging parameters, runs the query, and copies each hit's highlight
 * fragments onto the item. Fragments from sub-field variants are merged under their parent field
 * name. The JSON constructor rebuilds an instance from serialized Items and Pages.
 */
using Nest;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.Common.Exceptions;
using System.Collections.Generic;
using System.Linq;
using PrinoVex.Forensic.IndexerItems;
using System.Diagnostics;
using Newtonsoft.Json;

namespace PrinoVex.Forensic.Indexer.Paging
{
    public class PagedList<T> : IPagedList<T> where T : class
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly List<T> items;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly PagingInfo pagingInfo;

        [JsonConstructor]
        public PagedList(List<T> Items, PagingInfo Pages)
        {
            this.items = Items;
            this.pagingInfo = Pages;
        }

        [JsonProperty]
        public List<T> Items => items;

        [JsonProperty]
        public PagingInfo Pages => pagingInfo;

        public PagedList(ElasticClient ElasticClient, ISearchRequest<T> searchRequest, PagingParams pagingParams)
        {
            ISearchResponse<T> eir = null;
            // A page size below 1 sends the request unchanged, with no From or Size applied.
            if (pagingParams.PageSize < 1)
                eir = ElasticClient.Search<T>(searchRequest);
            else
            {
                // Offset is zero-based: PageSize 20 and PageNumber 3 give From 40 and Size 20, and
                // page 1 gives From 0.
                searchRequest.From = pagingParams.PageSize * (pagingParams.PageNumber - 1);
                searchRequest.Size = pagingParams.PageSize;
                eir = ElasticClient.Search<T>(searchRequest);
            }
            // A null or invalid response throws IndexerException carrying SearchFailed, so no
            // partial page is built.
            if (eir is null || !eir.IsValid)
                throw new IndexerException("Error Searching", new Common.Error(Common.ErrorCode.SearchFailed));

            var highlights = eir.HitsMetadata.Hits.Select(h => h.Highlight);
            // This branch runs whenever there is at least one hit; hits without highlights are
            // still added unchanged.
            if (highlights != null && highlights.Any())
            {
                this.items = new List<T>();
                foreach (IHit<T> h in eir.Hits)
                {
                    if (h.Highlight != null && h.Highlight.Any())
                    {
                        // T must implement ICommonBaseItem, or the cast throws
                        // InvalidCastException.
                        ICommonBaseItem Item = (ICommonBaseItem)h.Source;
                        Item.Highlights = new Dictionary<string, List<string>>();
                        foreach (var highlight in h.Highlight)
                        {
                            string HighlightKey = highlight.Key;
                            if (HighlightKey.Contains("edge_ngrammed") || HighlightKey.Contains("not_analyzed") || HighlightKey.Contains("stemmed"))
                            {
                                // Only the last dot segment is removed, so "Body.stemmed" becomes
                                // "Body" and its fragments join those keyed "Body".
                                var split = HighlightKey.LastIndexOf('.');
                                if (split > 0)
                                    HighlightKey = HighlightKey.Substring(0, split);
                            }
                            if (Item.Highlights.ContainsKey(HighlightKey))
                                Item.Highlights[HighlightKey].AddRange(highlight.Value);
                            else
                                Item.Highlights.Add(HighlightKey, highlight.Value.ToList());
                        }
                    }
                    Items.Add(h.Source);
                }
            }
            else
                this.items = eir.Documents.ToList();

            // Total counts every match, not only the items on this page.
            int Count = (int)eir.Total;
            this.pagingInfo = new PagingInfo(Count, pagingParams.PageNumber, pagingParams.PageSize);
        }
    }
}
