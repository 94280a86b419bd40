/*
 * The case-level contract: the generic entity proxy for Case plus one call that returns case
 * details.
 */
using System.Net.Http;
using System.Threading.Tasks;
using PrinoVex.Forensic.DataProvider.Model.Case;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy.Case
{
    public interface ICaseApi : IProxy<global::PrinoVex.Forensic.DataProvider.Model.Case.Case>
    {
        Task<global::PrinoVex.Forensic.DataProvider.Model.Case.Case> GetCaseDetails();
    }
}
