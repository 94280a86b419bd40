/*
 * Login call: sends a login ID and a password hash and gets back an AuthenticationResponse.
 */
using System.Net.Http;
using System.Threading.Tasks;
using PrinoVex.Forensic.DataProvider.Model.Master;
using Microsoft.Extensions.Primitives;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy
{
    public interface IAuthenticationApi : IHttpProxy
    {
        Task<AuthenticationResponse> Authenticate(string LoginID, string PasswordHash);
    }
}
