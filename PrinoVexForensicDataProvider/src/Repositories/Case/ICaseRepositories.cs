using PrinoVex.Forensic.DataProvider.Model;
using PrinoVex.Forensic.DataProvider.Model.Case;

namespace PrinoVex.Forensic.DataProvider.Repositories.Case
{
    /// <summary>
    /// Jobs of one kind (data load or export) over the case database.
    /// </summary>
    public interface IDataJobRepository<T> : IBaseRepository<T> where T : BaseEntity, IDataJob
    {
    }

    /// <summary>
    /// Audit entries of the case.
    /// </summary>
    public interface IAuditLogRepository : IBaseRepository<AuditLog>
    {
    }

    /// <summary>
    /// The case record kept in the case database.
    /// </summary>
    public interface ICaseRepository : IBaseRepository<Model.Case.Case>
    {
    }

    /// <summary>
    /// Report, export and load settings of the case.
    /// </summary>
    public interface ICaseSettingRepository : IBaseRepository<CaseSetting>
    {
    }

    /// <summary>
    /// Tasks of the data load jobs.
    /// </summary>
    public interface IDataLoadTaskRepository : IBaseRepository<DataLoadTask>
    {
    }

    /// <summary>
    /// Devices registered with the case.
    /// </summary>
    public interface IDeviceRepository : IBaseRepository<Device>
    {
    }

    /// <summary>
    /// Domains found in the case's evidences.
    /// </summary>
    public interface IDomainsRepository : IBaseRepository<Domains>
    {
    }

    /// <summary>
    /// Items of one export job, in its export tracker database.
    /// </summary>
    public interface IExportItemsRepository : IBaseRepository<ExportItems>
    {
    }

    /// <summary>
    /// Saved search keywords.
    /// </summary>
    public interface IKeywordsRepository : IBaseRepository<Keyword>
    {
    }

    /// <summary>
    /// Reports made from the case.
    /// </summary>
    public interface IReportRepository : IBaseRepository<Report>
    {
    }

    /// <summary>
    /// Roles of the case's users.
    /// </summary>
    public interface IRoleRepository : IBaseRepository<Role>
    {
    }

    /// <summary>
    /// Tags that items of the case can carry.
    /// </summary>
    public interface ITagRepository : IBaseRepository<Tag>
    {
    }

    /// <summary>
    /// Items that a data load could not process.
    /// </summary>
    public interface IUnprocessedItemsLogRepository : IBaseRepository<UnprocessedItemsLog>
    {
    }
}
