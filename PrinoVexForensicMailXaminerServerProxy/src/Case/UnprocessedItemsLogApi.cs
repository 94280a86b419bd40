using Microsoft.AspNetCore.JsonPatch;
using PrinoVex.Forensic.DataProvider.Model;
using PrinoVex.Forensic.DataProvider.Model.Case;
using PrinoVex.Forensic.MailXaminerServerProxy.Exceptions;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy.Case
{
    /// <summary>
    /// Unprocessed Items Log API
    /// </summary>
    public class UnprocessedItemsLogApi : ProxyBase<UnprocessedItemsLog>, IUnprocessedItemsLogApi
    {
        /// <summary>
        /// <see cref="UnprocessedItemsLogApi"/>
        /// </summary>
        /// <param name="URI"><see cref="IProxy{TModel}.URI"/></param>
        /// <param name="AuthToken"><see cref="IHttpProxy.AuthToken"/></param>
        public UnprocessedItemsLogApi(string URI, string AuthToken, System.Net.Http.HttpClient HttpClient)
            : base(URI, AuthToken, HttpClient)
        {
        }

        /// <summary>
        /// <see cref="IUnprocessedItemsLogApi.CreateAsync(List{UnprocessedItemsLog})"/>
        /// </summary>
        public async Task<List<UnprocessedItemsLog>> CreateAsync(List<UnprocessedItemsLog> UnprocessedItemsLogs)
        {
            // Every log in the list goes to the "bulk" path in a single POST as one JSON array.
            System.Net.Http.HttpResponseMessage HttpResponse = await ExecuteAsync(System.Net.Http.HttpMethod.Post, string.Format("bulk"), UnprocessedItemsLogs);

            // As with the other calls here, the status code is checked before the body is
            // deserialized, so an error response does not reach the deserializer.
            if (!HttpResponse.IsSuccessStatusCode)
            {
                string ErrorContent = await ReadResponseAsync(HttpResponse);
                throw new ServerProxyException((int)HttpResponse.StatusCode, ErrorContent);
            }
            return await ReadAndDeserializeResponseAsync<List<UnprocessedItemsLog>>(HttpResponse);
        }
    }
}
