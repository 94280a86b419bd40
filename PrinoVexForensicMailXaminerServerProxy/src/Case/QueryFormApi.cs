using Microsoft.AspNetCore.JsonPatch;
using PrinoVex.Forensic.DataProvider.Model;
using PrinoVex.Forensic.DataProvider.Model.Case;
using PrinoVex.Forensic.Indexer.Paging;
using PrinoVex.Forensic.MailXaminerServerProxy.Exceptions;
using System.Net.Http;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy.Case
{
    /// <summary>
    /// Query Form API
    /// </summary>
    public class QueryFormApi : ProxyBase<QueryForm>, IQueryFormApi
    {
        /// <summary>
        /// <see cref="QueryFormApi"/>
        /// </summary>
        /// <param name="URI"><see cref="IProxy{TModel}.URI"/></param>
        /// <param name="AuthToken"><see cref="IHttpProxy.AuthToken"/></param>
        public QueryFormApi(string URI, string AuthToken, HttpClient HttpClient)
            : base(URI, AuthToken, HttpClient)
        {
        }
    }
}
