using PrinoVex.Forensic.DataProvider.Model;
using PrinoVex.Forensic.DataProvider.Model.Case;

namespace PrinoVex.Forensic.DataProvider.Repositories.Case
{
    /// <summary>
    /// Jobs of one kind (data load or export) over the case database.
    /// </summary>
    public interface IDataJobRepository<T> : SelreNiaRepository<T> where T : BaseEntity, IDataJob
    {
    }

    /// <summary>
    /// Audit entries of the case.
    /// </summary>
    public interface IAuditLogRepository : SelreNiaRepository<AuditLog>
    {
    }

    /// <summary>
    /// The case record kept in the case database.
    /// </summary>
    public interface ICaseRepository : SelreNiaRepository<Model.Case.Case>
    {
    }

    /// <summary>
    /// Report, export and load settings of the case.
    /// </summary>
    public interface ICaseSettingRepository : SelreNiaRepository<CaseSetting>
    {
    }

    /// <summary>
    /// Tasks of the data load jobs.
    /// </summary>
    public interface IDataLoadTaskRepository : SelreNiaRepository<DataLoadTask>
    {
    }

    /// <summary>
    /// Devices registered with the case.
    /// </summary>
    public interface IDeviceRepository : SelreNiaRepository<Device>
    {
    }

    /// <summary>
    /// Domains found in the case's evidences.
    /// </summary>
    public interface IDomainsRepository : SelreNiaRepository<Domains>
    {
    }

    /// <summary>
    /// Items of one export job, in its export tracker database.
    /// </summary>
    public interface IExportItemsRepository : SelreNiaRepository<ExportItems>
    {
    }

    /// <summary>
    /// Saved search keywords.
    /// </summary>
    public interface IKeywordsRepository : SelreNiaRepository<Keyword>
    {
    }

    /// <summary>
    /// Reports made from the case.
    /// </summary>
    public interface IReportRepository : SelreNiaRepository<Report>
    {
    }

    /// <summary>
    /// Roles of the case's users.
    /// </summary>
    public interface IRoleRepository : SelreNiaRepository<Role>
    {
    }

    /// <summary>
    /// Tags that items of the case can carry.
    /// </summary>
    public interface ITagRepository : SelreNiaRepository<Tag>
    {
    }

    /// <summary>
    /// Items that a data load could not process.
    /// </summary>
    public interface IUnprocessedItemsLogRepository : SelreNiaRepository<UnprocessedItemsLog>
    {
    }
}
