using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Model.Resource;

namespace PrinoVex.Web.DataProvider.Repositories
{
    // The repositories that the master and resource-context repositories hand out, by what each
    // one stores.

    public interface IResourceJobRepository<TResourceJob> : SelreNiaRepository<TResourceJob>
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

    public interface IProjectJobRepository : SelreNiaRepository<ProjectJob>
    {
    }

    public interface INotificationRepository : SelreNiaRepository<Notification>
    {
    }

    public interface IScheduleRunRepository : SelreNiaRepository<ScheduleRun>
    {
    }

    public interface IThreadRepository : SelreNiaRepository<Thread>
    {
    }

    public interface IWorkLoadJobRepository : SelreNiaWorkLoadTypeRepository<WorkLoadJob>
    {
    }

    public interface IProcessedItemRepository : SelreNiaProcessedItemRepository<ProcessedItem>
    {
    }

    public interface IFolderRepository : SelreNiaProcessedItemRepository<Folder>
    {
    }
}
