/*
 * Entry point to data access: it exposes a domain name and the master repository, and gives
 * per-resource workload repositories for a resource ID.
 */
using PrinoVex.Web.DataProvider.Repositories;
using PrinoVex.Web.DataProvider.Model.Master;

namespace PrinoVex.Web.DataProvider
{
    public interface IRepository
    {
        string DomainName { get; }
        IResourceContextRepository GetResourceRepository<TResource>(string ResourceID,ResourceDBParam ResourceDBParam = null) where TResource:Resource;
        IMasterRepository MasterRepo { get; }
    }
}
