/*
 * Project proxy with an extra call that returns the default project.
 */
using PrinoVex.Forensic.DataProvider.Model.Master;
using System.Threading.Tasks;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy.Master
{
    public interface IProjectApi : IProxy<Project>
    {
        Task<Project> GetDefaultProject();
    }
}
