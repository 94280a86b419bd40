using Microsoft.AspNetCore.JsonPatch;
using PrinoVex.Forensic.DataProvider.Model;
using PrinoVex.Forensic.DataProvider.Model.Case;
using PrinoVex.Forensic.Indexer.Paging;
using PrinoVex.Forensic.MailXaminerServerProxy.Exceptions;
using System.Net.Http;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy.Case
{
    /// <summary>
    /// Tag API
    /// </summary>
    public class TagApi : ProxyBase<Tag>, ITagApi
    {
        /// <summary>
        /// <see cref="TagApi"/>
        /// </summary>
        /// <param name="URI"><see cref="IProxy{TModel}.URI"/></param>
        /// <param name="AuthToken"><see cref="IHttpProxy.AuthToken"/></param>
        public TagApi(string URI, string AuthToken, HttpClient HttpClient)
            : base(URI, AuthToken, HttpClient)
        {
        }
    }
}
