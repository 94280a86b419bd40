/*
 * Groups one domain's master-database repositories behind IMasterRepository and constructs the
 * fixed ones eagerly, each from the same domain name. Repositories for resources and resource jobs
 * depend on a ResourceDBParam, so two generic factory methods create them on demand. The one
 * exception is the user-job repository, which the constructor fixes using the default param
 * derived from User. Repository.GetResourceRepository uses GetResourceRepo to find a resource
 * before it opens that resource's workload database.
 */
using System.Runtime.CompilerServices;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Paging;
using PrinoVex.Web.DataProvider.Repositories.Master;

namespace PrinoVex.Web.DataProvider.Repositories
{

    public class MasterRepository : IMasterRepository
    {
        /// <summary>
        /// The setters are private and assigned only in the constructor, so each property keeps the
        /// same instance for the object's lifetime.
        /// </summary>
        public IStandardJobRepository StandardJobRepo { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public IProjectRepository ProjectRepo { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public IUserRepository UserRepo { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public IResourceJobRepository<UserJob> UserJobRepo { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public INotificationRepository NotificationRepo { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public IScheduleRepository ScheduleRepo { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public IScheduleRunRepository ScheduleRunsRepo { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public ISiteRepository SiteRepo { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public IProjectJobRepository ProjectJobRepo { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public IGroupRepository GroupRepo { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        
        public ITeamRepository TeamRepo { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Kept so that the factory methods can create repositories for the same domain after
        /// construction.
        /// </summary>
        readonly string DomainName;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MasterRepository(string DomainName)
        {
            this.DomainName = DomainName;
            this.StandardJobRepo = new StandardJobRepository(DomainName);
            this.ProjectRepo = new ProjectRepository(DomainName);
            this.ProjectJobRepo = new ProjectJobRepository(DomainName);
            this.NotificationRepo = new NotificationRepository(DomainName);
            this.ScheduleRepo = new ScheduleRepository(DomainName);
            this.ScheduleRunsRepo = new ScheduleRunRepository(DomainName);
            this.UserRepo = new UserRepository(DomainName);
            this.SiteRepo = new SiteRepository(DomainName);
            this.GroupRepo = new GroupRepository(DomainName);
            this.TeamRepo = new TeamRepository(DomainName);

            // The param is derived from User rather than UserJob, so this repository's
            // ResourceName comes from the User type (e.g. "Users" if GetResourName yields "User").
            this.UserJobRepo = GetResourceJobRepo<UserJob>(DataProviderHelper.PrepareResourceDBParam<User>());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IResourceJobRepository<TResourceJob> GetResourceJobRepo<TResourceJob>(ResourceDBParam ResourceDBParam)
            where TResourceJob: ResourceJob
        {
            // Nothing is cached: each call builds a new repository, even for an identical param.
            return new ResourceJobRepository<TResourceJob>(DomainName, ResourceDBParam);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IResourceRepository<TResource> GetResourceRepo<TResource>(ResourceDBParam ResourceDBParam)
            where TResource: Resource
        {
            // Same as GetResourceJobRepo; each call returns a new repository bound to this domain
            // and the given param.
            return new ResourceRepository<TResource>(DomainName, ResourceDBParam);
        }
    }
}
