using PrinoVex.Forensic.DataProvider.Model.Master;

namespace PrinoVex.Forensic.DataProvider.Repositories.Master
{
    /// <summary>
    /// History of the actions taken in the application.
    /// </summary>
    public interface IActivityHistoryRepository : IBaseRepository<ActivityHistory>
    {
    }

    /// <summary>
    /// The plugins that load evidence.
    /// </summary>
    public interface IDataLoadPluginRepository : IBaseRepository<DataLoadPlugin>
    {
    }

    /// <summary>
    /// The plugins that export items.
    /// </summary>
    public interface IDataExportPluginRepository : IBaseRepository<DataExportPlugin>
    {
    }
}
