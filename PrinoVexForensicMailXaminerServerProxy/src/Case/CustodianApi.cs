/*
 * Looks up a custodian by email address, with an async method and a blocking twin that send the
 * same GET to byemailaddress/{address}. Both check the status code before reading the body. On a
 * non-success reply, the numeric status and the raw response text become a ServerProxyException.
 * Otherwise the body is deserialized into a Custodian.
 */
using PrinoVex.Forensic.DataProvider.Model.Case;
using PrinoVex.Forensic.MailXaminerServerProxy.Exceptions;
using System.Threading.Tasks;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy.Case
{
    public class CustodianApi : ProxyBase<Custodian>, ICustodianApi
    {
        public CustodianApi(string URI, string AuthToken, System.Net.Http.HttpClient HttpClient)
            : base(URI, AuthToken, HttpClient)
        {

        }

        public async Task<Custodian> GetByEmailAddressAsync(string EmailAddress)
        {
            // The address is interpolated into the path exactly as passed in.
            var response = await ExecuteAsync(System.Net.Http.HttpMethod.Get,
                        $"byemailaddress/{EmailAddress}", null, null);

            if (!response.IsSuccessStatusCode)
            {
                var error = await ReadResponseAsync(response);
                throw new ServerProxyException((int)response.StatusCode, error);
            }

            return await ReadAndDeserializeResponseAsync(response);
        }

        public Custodian GetByEmailAddress(string EmailAddress)
        {
            // Blocks on .Result, so exceptions from the awaited calls arrive wrapped in
            // AggregateException, while the ServerProxyException below is thrown directly.
            var response = ExecuteAsync(System.Net.Http.HttpMethod.Get,
                        $"byemailaddress/{EmailAddress}", null, null).Result;

            if (!response.IsSuccessStatusCode)
            {
                var error = ReadResponseAsync(response).Result;
                throw new ServerProxyException((int)response.StatusCode, error);
            }

            return ReadAndDeserializeResponseAsync(response).Result;
        }
    }
}
