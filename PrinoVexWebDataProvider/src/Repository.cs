/*
 * Acts as the per-domain entry point: it builds the master repositories and opens
 * workload-database repositories for individual resources. Each new Repository registers itself in
 * a static map keyed by domain name and replaces any earlier entry for that domain.
 * GetResourceRepository looks up the resource in the master data and settles its database address.
 * It saves that address back if it changed, then returns a repository over the resource's workload
 * database.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Model.Resource;
using PrinoVex.Web.DataProvider.Repositories;

namespace PrinoVex.Web.DataProvider
{
    public class Repository: IRepository
    {
        /// <summary>
        /// The repository last opened for each domain, until RemoveLoaded lets it go.
        /// </summary>
        private static readonly ConcurrentDictionary<string, IRepository> LoadedRepositories = new ConcurrentDictionary<string, IRepository>();

        public static List<IRepository> GetAllLoadedRepositories() => LoadedRepositories.Values.ToList();

        public static void RemoveLoaded(string DomainName) => LoadedRepositories.TryRemove(DomainName, out _);

        public IMasterRepository MasterRepo { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public string DomainName { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Repository(string DomainName)
        {
            this.DomainName = DomainName;
            this.MasterRepo = new MasterRepository(DomainName);
            // Registration happens in the constructor, so building a second Repository for the
            // same domain replaces the first one in the map.
            LoadedRepositories[DomainName] = this;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IResourceContextRepository GetResourceRepository<TResource>(string ResourceID, ResourceDBParam ResourceDBParam = null)
            where TResource : Resource
        {
            ResourceDBParam = DataProviderHelper.PrepareResourceDBParam<TResource>(ResourceDBParam);
            var ResourceRepo = this.MasterRepo.GetResourceRepo<TResource>(ResourceDBParam);
            var Resource = ResourceRepo.GetBySourceID(ResourceID);

            // A stored address wins; otherwise a nested resource uses its numeric ID (e.g. 42
            // gives "42") and others use ResourceID itself. ResourceID must match an existing
            // record, since Resource is dereferenced.
            string DatabaseAddress = string.IsNullOrEmpty(Resource.DatabaseAddress) ? (ResourceDBParam.IsNestedResource ? Resource.ID.ToString() : ResourceID) : Resource.DatabaseAddress;

            // The parts are joined with "/", so a null DBRelativePath with ResourceName "Users"
            // gives "/Users".
            var WorkLoadDBRelativePath = ResourceDBParam.DBRelativePath + "/" + ResourceDBParam.ResourceName;
            var ResourceContextRepository = new ResourceContextRepository(new ResourceWorkLoadDataProviderContext(this.DomainName, DatabaseAddress, WorkLoadDBRelativePath));
            // The address is saved only when it was empty or differs, so later calls find it
            // stored and skip this update.
            if (Resource.DatabaseAddress != DatabaseAddress)
            {
                Resource.DatabaseAddress = DatabaseAddress;
                ResourceRepo.Update(Resource);
            }

            return ResourceContextRepository;
        }
    }
}
