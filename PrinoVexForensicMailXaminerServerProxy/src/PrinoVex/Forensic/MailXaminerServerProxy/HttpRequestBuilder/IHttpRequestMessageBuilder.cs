/*
 * Fluent builder for an HttpRequestMessage: each Set call returns the builder so calls can chain,
 * and Build produces the message. SetBodyAsStringContent accepts any object, which the
 * implementation must turn into string content.
 */
using Newtonsoft.Json;
using System.Net.Http;

namespace PrinoVex.Forensic.MailXaminerServerProxy.HttpRequestBuilder
{
    public interface IHttpRequestMessageBuilder
    {
        IHttpRequestMessageBuilder SetUrl(string Url);

        IHttpRequestMessageBuilder SetHttpMethod(HttpMethod HttpMethod);

        IHttpRequestMessageBuilder SetUserAgent(string UserAgent);

        IHttpRequestMessageBuilder SetAuthorizationHeader(string Token);

        IHttpRequestMessageBuilder SetHeaderProperty(string Name, string Value);

        IHttpRequestMessageBuilder SetBodyAsStringContent(object RequestBody);

        HttpRequestMessage Build();
    }
}
