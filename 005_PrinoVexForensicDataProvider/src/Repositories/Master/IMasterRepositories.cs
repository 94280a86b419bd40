using PrinoVex.Forensic.DataProvider.Model.Master;

namespace PrinoVex.Forensic.DataProvider.Repositories.Master
{
    /// <summary>
    /// History of the actions taken in the application.
    /// </summary>
    public interface IActivityHistoryRepository : SelreNiaRepository<ActivityHistory>
    {
    }

    /// <summary>
    /// The plugins that load evidence.
    /// </summary>
    public interface IDataLoadPluginRepository : SelreNiaRepository<DataLoadPlugin>
    {
    }

    /// <summary>
    /// The plugins that export items.
    /// </summary>
    public interface IDataExportPluginRepository : SelreNiaRepository<DataExportPlugin>
    {
    }
}
