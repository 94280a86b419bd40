/*
 * Provides repository operations for any ResourceJob subtype and adds no members of its own.
 * BaseResourceRepository picks its context from the concrete job type's full name.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Paging;

namespace PrinoVex.Web.DataProvider.Repositories
{
    /// <summary>
    /// Common repository operation for Resource
    /// </summary>
    /// <typeparam name="TResourceJob"></typeparam>
    public class ResourceJobRepository<TResourceJob> : BaseResourceRepository<TResourceJob>, IResourceJobRepository<TResourceJob> where TResourceJob : ResourceJob
    {
        public ResourceJobRepository(string DomainName, ResourceDBParam ResourceDBParam) : base(DomainName, ResourceDBParam)
        {
        }

    }

}
