/*
 * Data-load plugin proxy, adding a lookup of one plugin by its name.
 */
using PrinoVex.Forensic.DataProvider.Model.Master;
using System.Threading.Tasks;

namespace PrinoVex.Forensic.MailXaminerServerProxy.Proxy.Master
{
    public interface IDataLoadPluginApi : IProxy<DataLoadPlugin>
    {
        Task<DataLoadPlugin> GetAsync(string Name);
    }
}
