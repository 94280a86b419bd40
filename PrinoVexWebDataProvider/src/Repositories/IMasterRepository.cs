/*
 * Groups the master-data repositories: standard jobs, projects, project jobs, notifications,
 * schedules and their runs, users, sites, groups and teams. Resource and resource-job repositories
 * are generic and are obtained per call with a ResourceDBParam.
 */
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Paging;
using PrinoVex.Web.DataProvider.Repositories.Master;

namespace PrinoVex.Web.DataProvider.Repositories
{
    public interface IMasterRepository
    {
        IStandardJobRepository StandardJobRepo { get; }
        IProjectRepository ProjectRepo { get; }
        IProjectJobRepository ProjectJobRepo { get; }
        INotificationRepository NotificationRepo { get; }
        IScheduleRepository ScheduleRepo { get; }
        IScheduleRunRepository ScheduleRunsRepo { get; }
        /// <summary>
        /// The type argument must derive from Model.Master.Resource.
        /// </summary>
        IResourceRepository<TResource> GetResourceRepo<TResource>(ResourceDBParam ResourceDBParam)
            where TResource : Model.Master.Resource;
        IResourceJobRepository<TResourceJob> GetResourceJobRepo<TResourceJob>(ResourceDBParam ResourceDBParam)
            where TResourceJob : ResourceJob;

        /// <summary>
        /// A fixed resource-job repository for UserJob, alongside the generic GetResourceJobRepo.
        /// </summary>
        IResourceJobRepository<UserJob> UserJobRepo { get; }
        IUserRepository UserRepo { get;}
        ISiteRepository SiteRepo { get; }
        IGroupRepository GroupRepo { get; }
        ITeamRepository TeamRepo { get; }
    }
}
