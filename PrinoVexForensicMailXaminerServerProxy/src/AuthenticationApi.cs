/*
 * Logs in to the server and turns its JSON reply into a token pair. Authenticate builds a JSON
 * object holding the login ID and password hash, posts it through the inherited ExecuteAsync,
 * checks the status, then passes the response to ReadAndDeserializeResponseAsync, which reads the
 * body as text and maps it onto AuthenticationResponse.
 */
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy {
    /// <summary>
    /// Carries the token and refresh token taken from the login reply; its backing fields are
    /// marked so debugger variable windows do not show them.
    /// </summary>
    public class AuthenticationResponse {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string token;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string refreshToken;

        public string Token {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                return token;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set {
                token = value;
            }
        }

        public string RefreshToken {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                return refreshToken;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set {
                refreshToken = value;
            }
        }
    }

    public class AuthenticationApi : HttpProxy, IAuthenticationApi, IHttpProxy {
        /// <summary>
        /// No token: this is the call that gets one.
        /// </summary>
        public AuthenticationApi(string URI, HttpClient HttpClient) : base(URI, null, HttpClient) {
        }

        public async Task<AuthenticationResponse> ReadAndDeserializeResponseAsync(HttpResponseMessage responseMessage) {
            using (Stream responseStream = await responseMessage.Content.ReadAsStreamAsync()) {
                StreamReader streamReader = new StreamReader(responseStream);
                string contentString = await streamReader.ReadToEndAsync();
                // The body is first parsed untyped; for a JSON object this gives a JObject, whose
                // ToObject fills Token and RefreshToken from keys matching those names, ignoring
                // case, and leaves either one null when its key is absent.
                dynamic responseObj = JsonConvert.DeserializeObject<object>(contentString);
                return responseObj.ToObject<AuthenticationResponse>();
            }
        }

        public async Task<AuthenticationResponse> Authenticate(string LoginID, string PasswordHash) {
            // The property names LoginID and PasswordHash set here become the keys of the login
            // object.
            dynamic loginPost = new JObject();
            loginPost.LoginID = LoginID;
            loginPost.PasswordHash = PasswordHash;
            // A reply with an error status throws here instead of being read as a token response.
            HttpResponseMessage response = await ExecuteAsync(HttpMethod.Post, "", loginPost);
            response.EnsureSuccessStatusCode();
            AuthenticationResponse resObj = await ReadAndDeserializeResponseAsync(response);
            return resObj;
        }
    }
}
