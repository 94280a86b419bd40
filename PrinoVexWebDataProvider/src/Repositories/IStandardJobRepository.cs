/*
 * Declares a lookup that returns one standard job by job name and resource name, both of which may
 * be null.
 */
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;

namespace PrinoVex.Web.DataProvider.Repositories
{
    public interface IStandardJobRepository : IBaseRepository<StandardJob>
    {
        StandardJob GetbyName(StandardJobName? jobName, ResourceName? ResourceName);
    }
}
