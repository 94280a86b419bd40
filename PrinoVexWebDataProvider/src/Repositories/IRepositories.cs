using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Model.Resource;

namespace PrinoVex.Web.DataProvider.Repositories
{
    // The repositories that the master and resource-context repositories hand out, by what each
    // one stores.

    public interface IResourceJobRepository<TResourceJob> : IBaseRepository<TResourceJob>
        where TResourceJob : ResourceJob
    {
    }

    public interface IGroupRepository : IResourceRepository<Group>
    {
    }

    public interface ISiteRepository : IResourceRepository<Site>
    {
    }

    public interface ITeamRepository : IResourceRepository<Team>
    {
    }

    public interface IProjectJobRepository : IBaseRepository<ProjectJob>
    {
    }

    public interface INotificationRepository : IBaseRepository<Notification>
    {
    }

    public interface IScheduleRunRepository : IBaseRepository<ScheduleRun>
    {
    }

    public interface IThreadRepository : IBaseRepository<Thread>
    {
    }

    public interface IWorkLoadJobRepository : IBaseWorkLoadTypeRepository<WorkLoadJob>
    {
    }

    public interface IProcessedItemRepository : IBaseProcessedItemRepository<ProcessedItem>
    {
    }

    public interface IFolderRepository : IBaseProcessedItemRepository<Folder>
    {
    }
}
