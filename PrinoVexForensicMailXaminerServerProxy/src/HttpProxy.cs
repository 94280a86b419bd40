/*
 * Sends one HTTP request per call. The optional resource is appended to the base URI, the request
 * is assembled through the builder with default and caller headers, and it is sent on the shared
 * HttpClient. The token is fixed at construction and added to every request when it is not empty.
 */
using PrinoVex.Forensic.MailXaminerServerProxy.HttpRequestBuilder;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Primitives;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy
{
    public class HttpProxy : IHttpProxy
    {
        public string URI { get; private set; }
        public HttpClient HttpClient { get; private set; }
        readonly string _authToken;

        public HttpProxy(string URI, string AuthToken, HttpClient HttpClient)
        {
            this.URI = URI;
            this.HttpClient = HttpClient;
            _authToken = AuthToken;
        }

        public Task<HttpResponseMessage> ExecuteAsync(HttpMethod Method, string Resource, object RequestBody = null, Dictionary<string, StringValues> headers = null)
        {
            string strResourceURI = URI;
            // A null Resource targets URI itself, but an empty one still appends a slash. With URI
            // "x/tags", Resource "5" gives "x/tags/5" and Resource "" gives "x/tags/".
            if (Resource != null)
                strResourceURI = strResourceURI + $"/{Resource}";

            IHttpRequestMessageBuilder httpRequestMsgBuilder = new HttpRequestMessageBuilder()
                .SetUrl(strResourceURI)
                .SetHttpMethod(Method)
                .SetUserAgent(System.Environment.MachineName);

            if (RequestBody != null)
                httpRequestMsgBuilder = httpRequestMsgBuilder.SetBodyAsStringContent(RequestBody);

            // A null or empty token means no Authorization header is set.
            if (!string.IsNullOrEmpty(_authToken))
                httpRequestMsgBuilder = httpRequestMsgBuilder.SetAuthorizationHeader(_authToken);

            httpRequestMsgBuilder = httpRequestMsgBuilder.SetHeaderProperty("workspace", "Default");

            if (headers != null)
            {
                foreach (var itm in headers)
                {
                    // Casting StringValues to string joins multiple values with commas. For
                    // example, {"a","b"} becomes "a,b".
                    httpRequestMsgBuilder = httpRequestMsgBuilder.SetHeaderProperty(itm.Key, (string)itm.Value);
                }
            }


            HttpRequestMessage HttpRqstMsg = httpRequestMsgBuilder.Build();
            // The task is returned without awaiting, so the caller owns the response.
            return HttpClient.SendAsync(HttpRqstMsg);
        }
    }
}
