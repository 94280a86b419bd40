/*
 * Lowest-level contract under these API interfaces: send one HTTP request to a resource and return
 * the raw response. The body and headers default to null.
 */
using Microsoft.Extensions.Primitives;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy
{
    public interface IHttpProxy
    {
        Task<HttpResponseMessage> ExecuteAsync(HttpMethod Method, string Resource, object RequestBody = null, Dictionary<string, StringValues> headers = null);
    }
}
