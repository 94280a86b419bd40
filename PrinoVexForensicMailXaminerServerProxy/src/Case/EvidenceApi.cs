using System;
using System.Net.Http;
using System.Threading.Tasks;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.IndexerItems;
using PrinoVex.Forensic.Indexer.Paging;
using PrinoVex.Forensic.MailXaminerServerProxy.Exceptions;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy.Case
{
    /// <summary>
    /// Class which will internally handle all Case Api calls to Python Server
    /// </summary>
    public class EvidenceApi : ProxyBase<PrinoVex.Forensic.DataProvider.Model.Case.Evidence>, IEvidenceApi
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EvidenceApi"/> class.
        /// </summary>
        /// <param name="URI">The URI.</param>
        /// <param name="AuthToken">The authentication token.</param>
        /// <param name="HttpClient">The HTTP client.</param>
        public EvidenceApi(string URI, string AuthToken, HttpClient HttpClient) : base(URI, AuthToken, HttpClient)
        {

        }
        #region Folder

        /// <summary>
        /// Folders the asynchronous.
        /// </summary>
        /// <param name="RuleGroup">The rule group.</param>
        /// <param name="PagingParams">The paging parameters.</param>
        /// <returns></returns>
        public async Task<IPagedList<FolderItem>> GetFoldersAsync(RuleGroup RuleGroup, PagingParams PagingParams)
        {
            var Query = GeneratePagingAndFilterQueryString(PagingParams);
            // The filter RuleGroup travels as the POST body while paging and filtering options go
            // in the query string, which is why this uses POST rather than GET.
            var Result = await ExecuteAsync(HttpMethod.Post, "childnodes?" + Query, RuleGroup).ConfigureAwait(false);
            if (!Result.IsSuccessStatusCode)
            {
                // The error body is read before throwing so the server's own message reaches the
                // caller together with the numeric HTTP status code.
                var ErrorContent = await ReadResponseAsync(Result).ConfigureAwait(false);
                throw new ServerProxyException((int)Result.StatusCode, ErrorContent);
            }
            // Success path only: the body is read as a paged list of FolderItem, so the server is
            // expected to answer with that paged shape rather than a bare array.
            return await ReadAndDeserializeResponseAsync<PagedList<FolderItem>, FolderItem>(Result).ConfigureAwait(false);
        }

        /// <summary>
        /// Folders the asynchronous.
        /// </summary>
        /// <param name="FolderID">The folder identifier.</param>
        /// <returns></returns>
        public async Task<FolderItem> GetFolderAsync(string FolderID)
        {            
            // FolderID is appended to the path as given; a null or empty id yields the bare
            // "childnodes/" route.
            var Result = await ExecuteAsync(HttpMethod.Get, "childnodes/"+ FolderID).ConfigureAwait(false);
            if (!Result.IsSuccessStatusCode)
            {
                var ErrorContent = await ReadResponseAsync(Result).ConfigureAwait(false);
                throw new ServerProxyException((int)Result.StatusCode, ErrorContent);
            }
            // Unlike the list call, a single folder is expected as one FolderItem object.
            return await ReadAndDeserializeResponseAsync<FolderItem>(Result).ConfigureAwait(false);
        }

        #endregion

      
    }
}
