/*
 * Resolves an IP address to a GeoLocation by querying an external JSON geolocation service over
 * HTTP. Lookup returns null without sending a request for text that is not an IPv4 or IPv6
 * address, and throws HttpRequestException on a non-success status. Otherwise it hands the
 * response to ReadAndDeserializeResponseAsync, which reads the body as a string and maps it with
 * Json.NET through a custom contract resolver. One HttpClient per instance is reused for every
 * call.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using PrinoVex.Forensic.IndexerItems;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;

namespace PrinoVex.Forensic.ForensicsFramework.GeoIp
{
    public class IPLookup : IIPLookup
    {
        readonly HttpClient HttpClient;

        public IPLookup()
        {
            HttpClient = null;
            this.HttpClient = new HttpClient();
        }

        public async System.Threading.Tasks.Task<GeoLocation> Lookup(string IPAddress)
        {
            if (!this.IsValidIpAddress(IPAddress)) return null;
            // The fields query parameter selects which properties the service puts in the response
            // body that is deserialized below.
            string url = $"http://ip-api.com/json/{IPAddress}?fields=status,message,continent,continentCode,country,countryCode,region,regionName,city,district,zip,lat,lon,timezone,offset,currency,isp,org,as,asname,reverse,mobile,proxy,query";
            var request = new HttpRequestMessage(HttpMethod.Get, url);

            HttpResponseMessage responseMessage = await this.HttpClient.SendAsync(request);
            if (!responseMessage.IsSuccessStatusCode)
                throw new HttpRequestException($"API Response message failed wish statusCode {responseMessage.StatusCode}");
            return await ReadAndDeserializeResponseAsync(responseMessage);
        }

        /// <summary>
        /// Virtual so a subclass can change how the body becomes a GeoLocation. The object is
        /// returned whatever its status field holds; no check on it is made here.
        /// </summary>
        protected virtual async System.Threading.Tasks.Task<GeoLocation> ReadAndDeserializeResponseAsync(HttpResponseMessage responseMessage)
        {
            using (var stream = await responseMessage.Content.ReadAsStreamAsync())
            {
                var sr = new System.IO.StreamReader(stream);
                string jsonString = await sr.ReadToEndAsync();

                JsonSerializerSettings jsonSerializerOptions = new JsonSerializerSettings
                {
                    DateFormatString = "yyyy-MM-ddTHH:mm:ss.FFFZ",
                    ContractResolver = new GeoLocationContractResolver(),
                };
                GeoLocation geoLocation = JsonConvert.DeserializeObject<GeoLocation>(jsonString, jsonSerializerOptions);
                return geoLocation;
            }
        }
        private bool IsValidIpAddress(string ipAddress) => !string.IsNullOrEmpty(ipAddress) && System.Net.IPAddress.TryParse(ipAddress, out IPAddress address) && (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork || address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6);

        /// <summary>
        /// ResolvePropertyName receives a GeoLocation member name and returns the JSON key it is
        /// matched against. Members named status, message and _as map to Status, Message and As,
        /// and all other members keep their default name. When reading, Json.NET falls back to
        /// case-insensitive matching, so As still meets the lowercase "as" key, and "as" is a C#
        /// keyword.
        /// </summary>
        private class GeoLocationContractResolver : DefaultContractResolver
        {
            private Dictionary<string, string> PropertyMappings { get; set; }

            public GeoLocationContractResolver()
            {
                this.PropertyMappings = new Dictionary<string, string> { { "status", "Status" }, { "message", "Message" }, { "_as", "As" } };
            }

            protected override string ResolvePropertyName(string propertyName)
            {
                string mappedName;
                return this.PropertyMappings.TryGetValue(propertyName, out mappedName) ? mappedName : base.ResolvePropertyName(propertyName);
            }
        }
    }
}
