/*
 * Custodian proxy: the generic IProxy entity calls plus an asynchronous lookup of one custodian by
 * email address.
 */
using System.Threading.Tasks;
using PrinoVex.Forensic.DataProvider.Model.Case;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy.Case
{
    public interface ICustodianApi : IProxy<global::PrinoVex.Forensic.DataProvider.Model.Case.Custodian>
    {
        Task<global::PrinoVex.Forensic.DataProvider.Model.Case.Custodian> GetByEmailAddressAsync(string EmailAddress);
    }
}
