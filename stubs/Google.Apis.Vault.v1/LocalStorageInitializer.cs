// Part of the Google.Apis.Vault.v1 stand-in, not of Google's client. The code downloads an export's
// files with the served Google.Apis.Storage.v1 client (Objects.Get, then MediaDownloader on the
// object's media link). Google's servers cannot be reached, so this initializer, given as the
// services' HttpClientInitializer (the credential) on this machine, puts an in-process handler
// under the client's message handler. The handler answers the Storage JSON API from the stand-in's
// buckets folder (<root>/google/vault/buckets/<bucket>/<object name>): object metadata for
// GET .../storage/v1/b/<bucket>/o/<object>, and the content, in ranges when asked, for alt=media.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Http;
using Newtonsoft.Json;

namespace Google.Apis.Vault.v1
{
    public class LocalStorageInitializer : IConfigurableHttpClientInitializer
    {
        public void Initialize(ConfigurableHttpClient httpClient)
        {
            httpClient.MessageHandler.InnerHandler = new LocalStorageHandler();
        }

        private class LocalStorageHandler : HttpMessageHandler
        {
            private static readonly Regex ObjectPath = new Regex("^/(download/)?storage/v1/b/([^/]+)/o/([^/]+)$");

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var match = ObjectPath.Match(request.RequestUri.AbsolutePath);
                if (request.Method != HttpMethod.Get || !match.Success)
                    return Task.FromResult(Error(HttpStatusCode.BadRequest, "Only object get and download are served here."));

                string bucket = Uri.UnescapeDataString(match.Groups[2].Value);
                string objectName = Uri.UnescapeDataString(match.Groups[3].Value);
                string path = LocalVault.ObjectPath(bucket, objectName);
                if (!File.Exists(path))
                    return Task.FromResult(Error(HttpStatusCode.NotFound, "No such object: " + bucket + "/" + objectName));

                bool media = request.RequestUri.Query.TrimStart('?').Split('&').Contains("alt=media");
                return Task.FromResult(media ? Content(request, path) : Metadata(request, bucket, objectName, path));
            }

            private static HttpResponseMessage Metadata(HttpRequestMessage request, string bucket, string objectName, string path)
            {
                string md5;
                using (var md5Algorithm = MD5.Create())
                using (var stream = File.OpenRead(path))
                    md5 = Convert.ToBase64String(md5Algorithm.ComputeHash(stream));
                var body = new
                {
                    kind = "storage#object",
                    bucket = bucket,
                    name = objectName,
                    size = new FileInfo(path).Length.ToString(),
                    md5Hash = md5,
                    contentType = path.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) ? "application/zip" : "application/octet-stream",
                    mediaLink = request.RequestUri.GetLeftPart(UriPartial.Authority) + "/download/storage/v1/b/"
                        + Uri.EscapeDataString(bucket) + "/o/" + Uri.EscapeDataString(objectName) + "?alt=media"
                };
                return Json(HttpStatusCode.OK, body);
            }

            private static HttpResponseMessage Content(HttpRequestMessage request, string path)
            {
                byte[] bytes = File.ReadAllBytes(path);
                var range = request.Headers.Range?.Ranges.FirstOrDefault();
                if (range == null || bytes.Length == 0)
                    return new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(bytes) };

                long from = range.From ?? Math.Max(0, bytes.Length - (range.To ?? 0));
                long to = Math.Min(range.From.HasValue ? range.To ?? bytes.Length - 1 : bytes.Length - 1, bytes.Length - 1);
                if (from >= bytes.Length || from > to)
                    return Error(HttpStatusCode.RequestedRangeNotSatisfiable, "The range is past the end of the object.");
                var response = new HttpResponseMessage(HttpStatusCode.PartialContent)
                {
                    Content = new ByteArrayContent(bytes, (int)from, (int)(to - from + 1))
                };
                response.Content.Headers.ContentRange = new ContentRangeHeaderValue(from, to, bytes.Length);
                return response;
            }

            private static HttpResponseMessage Error(HttpStatusCode status, string message)
            {
                return Json(status, new { error = new { code = (int)status, message = message, errors = new[] { new { domain = "global", reason = status.ToString(), message = message } } } });
            }

            private static HttpResponseMessage Json(HttpStatusCode status, object body)
            {
                return new HttpResponseMessage(status)
                {
                    Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
                };
            }
        }
    }
}
