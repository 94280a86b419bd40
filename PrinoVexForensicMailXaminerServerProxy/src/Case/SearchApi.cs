/*
 * Sends search, single-item and count requests for a case through the inherited ExecuteAsync, each
 * with a relative path and a query string. Every method builds its query string, sends the
 * request, and on a non-success status reads the body as the message of a ServerProxyException
 * before any deserialization is attempted. Search and GetItembyID route by the WorkloadType value,
 * while GetCount always posts to Items/Count.
 */
using Microsoft.AspNetCore.JsonPatch;
using Newtonsoft.Json;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model;
using PrinoVex.Forensic.DataProvider.Model.Case;
using PrinoVex.Forensic.Indexer.Paging;
using PrinoVex.Forensic.IndexerItems;
using PrinoVex.Forensic.MailXaminerServerProxy.Exceptions;
using PrinoVex.Forensic.MailXaminerServerProxy.HttpRequestBuilder;
using System.Net.Http;
using System.Threading.Tasks;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy.Case
{
    /// <summary>
    /// Items API
    /// </summary>
    public class SearchApi : ProxyBase<SearchInstance>, ISearchApi
    {
        /// <summary>
        /// <see cref="SearchApi"/>
        /// </summary>
        /// <param name="URI"><see cref="IProxy{TModel}.URI"/></param>
        /// <param name="AuthToken"><see cref="IHttpProxy.AuthToken"/></param>
        public SearchApi(string URI, string AuthToken, HttpClient HttpClient)
            : base(URI, AuthToken, HttpClient)
        {
        }

        /// <summary>
        /// <see cref="ISearchApi.Search{TR}(RuleGroup, WorkloadType, PagingParams, string, string, bool, bool)"/>
        /// </summary>
        public async Task<IPagedList<TR>> Search<TR>(RuleGroup SearchRuleGroup, WorkloadType WorkloadType, PagingParams PagingParams, string IncludeFields, string ExcludeFields,bool Highlight, bool IncludeEmbedded)
            where TR : BaseItem
        {          
            // string.Format renders the bools as True or False, so Highlight true and
            // IncludeEmbedded false append "&Highlight=True&IncludeEmbedded=False" after whatever
            // the paging and filter part yields.
            string QueryString = string.Format("{0}&Highlight={1}&IncludeEmbedded={2}", GeneratePagingAndFilterQueryString(PagingParams), Highlight, IncludeEmbedded);

            // Field lists are passed through as given, and a null or empty value leaves the
            // parameter out entirely.
            if (!string.IsNullOrEmpty(IncludeFields))
                QueryString += string.Format("&IncludeFields={0}", IncludeFields);

            if (!string.IsNullOrEmpty(ExcludeFields))
                QueryString += string.Format("&ExcludeFields={0}", ExcludeFields);

            // The enum is formatted by its name, so the path is the workload name followed by the
            // query, and the rule group is the POST body.
            HttpResponseMessage HttpResponse = await ExecuteAsync(HttpMethod.Post, string.Format("{0}?{1}", WorkloadType, QueryString), SearchRuleGroup);

            if (!HttpResponse.IsSuccessStatusCode)
            {
                // The error body is read as text so the exception carries the server's message
                // along with the numeric status.
                string Message = await ReadResponseAsync(HttpResponse);
                throw new ServerProxyException((int)HttpResponse.StatusCode, Message);
            }

            return await ReadAndDeserializeResponseAsync<PagedList<TR>, TR>(HttpResponse);
        }

        /// <summary>
        /// <see cref="ISearchApi.GetItembyID{TR}(string, WorkloadType, string, string, bool)"/>
        /// </summary>
        public async Task<TR> GetItembyID<TR>(string DocumentID, WorkloadType WorkloadType, string IncludeFields, string ExcludeFields, bool Highlight)
        {
            // Unlike Search, no paging or IncludeEmbedded parameters are sent, and Highlight
            // always comes first so the later parameters can begin with an ampersand.
            string QueryString = string.Format("Highlight={0}", Highlight);

            if (!string.IsNullOrEmpty(IncludeFields))
                QueryString += string.Format("&IncludeFields={0}", IncludeFields);

            if (!string.IsNullOrEmpty(ExcludeFields))
                QueryString += string.Format("&ExcludeFields={0}", ExcludeFields);

            // An ID of abc yields the workload name, then "/abc", then the query, and a GET
            // carries no body, hence null.
            HttpResponseMessage HttpResponse = await ExecuteAsync(HttpMethod.Get, string.Format("{0}/{1}?{2}", WorkloadType, DocumentID, QueryString), null);

            if (!HttpResponse.IsSuccessStatusCode)
            {
                string Message = await ReadResponseAsync(HttpResponse);
                throw new ServerProxyException((int)HttpResponse.StatusCode, Message);
            }

            // TR has no BaseItem constraint here, so any type the response can be deserialized
            // into is accepted.
            return await ReadAndDeserializeResponseAsync<TR>(HttpResponse);
        }
        /// <summary>
        /// <see cref="ISearchApi.GetCount(RuleGroup, bool)"/>
        /// </summary>
        public async Task<object> GetCount(RuleGroup RuleGroup, bool IncludeEmbedded)
        {
            string QueryString = string.Format("IncludeEmbedded={0}", IncludeEmbedded);

            HttpResponseMessage HttpResponse = await ExecuteAsync(HttpMethod.Post, string.Format("Items/Count?{0}", QueryString), RuleGroup);

            if (!HttpResponse.IsSuccessStatusCode)
            {
                string Message = await ReadResponseAsync(HttpResponse);
                throw new ServerProxyException((int)HttpResponse.StatusCode, Message);
            }

            // Deserializing to object leaves the result untyped, so the caller gets whatever
            // Newtonsoft produces for the returned JSON, such as a number or a JObject.
            return JsonConvert.DeserializeObject<object>(await ReadResponseAsync(HttpResponse));
        }
    }
}
