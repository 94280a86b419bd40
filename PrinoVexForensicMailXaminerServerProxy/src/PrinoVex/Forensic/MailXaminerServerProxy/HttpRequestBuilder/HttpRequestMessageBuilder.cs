/*
 * Assembles one HttpRequestMessage step by step. Each setter validates its argument, changes the
 * single message created in the constructor and returns the builder so calls can be chained. Build
 * hands back that same message once a URL is set. Because the message is shared, a builder should
 * serve one request only, since setters called after Build change the message already returned.
 */
using Microsoft.AspNetCore.JsonPatch;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace PrinoVex.Forensic.MailXaminerServerProxy.HttpRequestBuilder
{
    /// <summary>
    /// Http Request Builder implementation
    /// </summary>
    public class HttpRequestMessageBuilder : IHttpRequestMessageBuilder
    {
        private HttpRequestMessage HttpRequestMessage { get; set; }

        /// <summary>
        /// <see cref="HttpRequestMessageBuilder"/>
        /// </summary>
        public HttpRequestMessageBuilder()
        {
            HttpRequestMessage = new HttpRequestMessage();
        }

        /// <summary>
        /// <see cref="IHttpRequestMessageBuilder.SetUrl(string)"/>
        /// </summary>
        public IHttpRequestMessageBuilder SetUrl(string Url)
        {
            if (string.IsNullOrEmpty(Url))
                throw new ArgumentNullException("Url");

            // Uri(string) accepts only absolute URIs, so a relative path throws UriFormatException
            // here and callers must pass the full address.
            HttpRequestMessage.RequestUri = new Uri(Url);

            return this;
        }

        /// <summary>
        /// <see cref="IHttpRequestMessageBuilder.SetHttpMethod(HttpMethod)"/>
        /// </summary>
        public IHttpRequestMessageBuilder SetHttpMethod(HttpMethod HttpMethod)
        {
            HttpRequestMessage.Method = HttpMethod;

            return this;
        }

        /// <summary>
        /// <see cref="IHttpRequestMessageBuilder.SetUserAgent(string)"/>
        /// </summary>
        public IHttpRequestMessageBuilder SetUserAgent(string UserAgent)
        {
            if (string.IsNullOrEmpty(UserAgent))
                throw new ArgumentNullException("UserAgent");

            // Headers.Add appends rather than replaces, so a second call does not overwrite the
            // earlier value.
            HttpRequestMessage.Headers.Add("User-Agent", UserAgent);

            return this;
        }

        /// <summary>
        /// <see cref="IHttpRequestMessageBuilder.SetAuthorizationHeader(string)"/>
        /// </summary>
        public IHttpRequestMessageBuilder SetAuthorizationHeader(string Token)
        {
            if (string.IsNullOrEmpty(Token))
                throw new ArgumentNullException("Token");

            // The token is sent as given, with no scheme added, so any prefix such as Bearer must
            // already be part of it.
            HttpRequestMessage.Headers.Add("Authorization", Token);

            return this;
        }

        /// <summary>
        /// <see cref="IHttpRequestMessageBuilder.SetBodyAsStringContent(object)"/>
        /// </summary>
        public IHttpRequestMessageBuilder SetBodyAsStringContent(object RequestBody)
        {
            if (RequestBody == null)
                throw new ArgumentNullException("RequestBody");

            // The body is serialized with default Newtonsoft settings, and because null is
            // rejected above, requests without a body must skip this call rather than pass null.
            HttpRequestMessage.Content = new StringContent(JsonConvert.SerializeObject(RequestBody), Encoding.UTF8, "application/json");

            return this;
        }

        /// <summary>
        /// <see cref="IHttpRequestMessageBuilder.SetHeaderProperty(string, string)"/>
        /// </summary>
        public IHttpRequestMessageBuilder SetHeaderProperty(string Name,string Value)
        {
            if (string.IsNullOrEmpty(Name))
                throw new ArgumentNullException("Name");

            if (string.IsNullOrEmpty(Value))
                throw new ArgumentNullException("Value");

            // This uses the same request Headers collection, so content headers such as
            // Content-Type cannot be set this way.
            HttpRequestMessage.Headers.Add(Name, Value);            

            return this;
        }        

        /// <summary>
        /// <see cref="IHttpRequestMessageBuilder.Build()"/>
        /// </summary>
        public HttpRequestMessage Build()
        {
            // A builder whose SetUrl was never called fails here instead of producing a request
            // with no address.
            if (HttpRequestMessage.RequestUri == null || HttpRequestMessage.Method == null)
                throw new InvalidOperationException("Request URL or Http Method is not set.");

            return HttpRequestMessage;
        }
    }
}
