/*
 * Builds HTTP requests that carry a caller-supplied user-agent header and reads a response body
 * back as text; the caller sends the request and keeps ownership of both messages.
 */
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace PrinoVex.Web.ExecutionService.Utility
{
    public static class HttpUtil
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static HttpRequestMessage CreateRequest(HttpMethod method, string url, string userAgent)
        {
            var request = new HttpRequestMessage(method, url);
            request.Headers.Add("user-agent", userAgent);
            return request;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static async Task<string> ReadResponse(HttpResponseMessage responseMessage)
        {
            // The stream and reader are both disposed once the body is read; ReadToEnd itself runs
            // synchronously after the stream has been obtained.
            using (var stream = await responseMessage.Content.ReadAsStreamAsync())
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
