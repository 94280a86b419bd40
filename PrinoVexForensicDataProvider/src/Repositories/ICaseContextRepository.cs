using PrinoVex.Forensic.DataProvider.Model.Case;
using PrinoVex.Forensic.DataProvider.Repositories.Case;

namespace PrinoVex.Forensic.DataProvider.Repositories
{
    /// <summary>
    /// The wrapper over the "[CaseName]_Context" database.
    /// </summary>
    public interface ICaseContextRepository
    {
        /// <summary>
        /// The wrapped instance of the "" database context.
        /// Wrap this context in a repository unit instance to make it thread-safe.
        /// </summary>
        CaseDataProviderContext Context { get; }

        /// <summary>
        /// Every repository listed here works over the per-case store, so the master repository's
        /// same-named types answer for a different database.
        /// </summary>
        ICaseRepository CaseRepo { get; }
        ICustodianRepository CustodianRepo { get; }
        IAuditLogRepository AuditLogRepo { get; }
        IDeviceRepository DeviceRepo { get; }
        IEvidenceRepository EvidenceRepo { get; }
        IUserRepository UserRepo { get; }
        /// <summary>
        /// Load and export job repositories share one generic job contract and differ only in the
        /// job type and their summary queries.
        /// </summary>
        IDataLoadJobRepository DataLoadJobRepo { get; }
        IDataExportJobRepository DataExportJobRepo { get; }
        ITagRepository TagRepo { get; }
        IRoleRepository RoleRepo { get; }
        ISearchInstanceRepository SearchInstanceRepo { get; }
        IGadgetRepository GadgetRepo { get; }
        IDashboardRepository DashboardRepo { get; }
        IKeywordsRepository KeywordRepo { get; }
        IStandardFiltersRepository StandardFiltersRepo { get; }
        IUnprocessedItemsLogRepository UnprocessedItemsLogRepo { get; }
        IReportRepository ReportRepo { get; }
        IDomainsRepository DomainsRepo { get; }
        ICaseSettingRepository CaseSettingRepo { get; }
        IDataLoadTaskRepository DataLoadTaskRepo { get; }
    }
}
