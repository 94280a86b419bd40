/*
 * Bundles the data-access repositories for one case around a single CaseDataProviderContext. The
 * constructor stores that context and builds every repository with the same context object, so
 * they all work against it. Callers then reach each repository through its property; all are
 * created up front rather than on first use.
 */
using log4net;
using PrinoVex.Forensic.DataProvider.Model.Case;
using PrinoVex.Forensic.DataProvider.Repositories.Case;

namespace PrinoVex.Forensic.DataProvider.Repositories
{
    public class CaseContextRepository : ICaseContextRepository
    {
        /// <summary>
        /// Assigned once in the constructor; the private setter keeps outside code from swapping
        /// the context under the repositories already built on it.
        /// </summary>
        public CaseDataProviderContext Context { get; private set; }
        public ICustodianRepository CustodianRepo { get; private set; }
        public IAuditLogRepository AuditLogRepo { get; private set; }
        public IDeviceRepository DeviceRepo { get; private set; }
        public IEvidenceRepository EvidenceRepo { get; private set; }
        public IUserRepository UserRepo { get; private set; }
        public ICaseRepository CaseRepo { get; private set; }
        public IDataLoadJobRepository DataLoadJobRepo { get; private set; }
        public IDataExportJobRepository DataExportJobRepo { get; private set; }
        public ITagRepository TagRepo { get; private set; }
        public IRoleRepository RoleRepo { get; private set; }
        /// <summary>
        /// Has no setter at all, so only the constructor can assign it, whereas the other
        /// properties could still be reassigned inside this class.
        /// </summary>
        public ISearchInstanceRepository SearchInstanceRepo { get; }
        public IGadgetRepository GadgetRepo { get; private set; }
        public IDashboardRepository DashboardRepo { get; private set; }
        public IKeywordsRepository KeywordRepo { get; private set; }
        public IStandardFiltersRepository StandardFiltersRepo { get; private set; }
        public IUnprocessedItemsLogRepository UnprocessedItemsLogRepo { get; private set; }
        public IReportRepository ReportRepo { get; private set; }
        public IDomainsRepository DomainsRepo { get; private set; }
        public ICaseSettingRepository CaseSettingRepo { get; private set; }
        public IDataLoadTaskRepository DataLoadTaskRepo { get; private set; }

        /// <summary>
        /// A null context is not rejected here; it is handed on unchanged to every repository.
        /// </summary>
        public CaseContextRepository(CaseDataProviderContext CaseDataProviderContext)
        {
            // Must stay first: each following line reads Context, so moving it later would give
            // the earlier repositories a null context.
            Context = CaseDataProviderContext;
            CaseRepo = new CaseRepository(Context);
            CustodianRepo = new CustodianRepository(Context);
            AuditLogRepo = new AuditLogRepository(Context);
            DeviceRepo = new DeviceRepository(Context);
            EvidenceRepo = new EvidenceRepository(Context);
            UserRepo = new UserRepository(Context);
            DataLoadJobRepo = new DataLoadJobRepository(Context);
            DataExportJobRepo = new DataExportJobRepository(Context);
            TagRepo = new TagRepository(Context);
            RoleRepo = new RoleRepository(Context);
            SearchInstanceRepo = new SearchInstanceRepository(Context);
            GadgetRepo = new GadgetRepository(Context);
            DashboardRepo = new DashboardRepository(Context);
            KeywordRepo = new KeywordsRepository(Context);
            StandardFiltersRepo = new StandardFiltersRepository(Context);
            UnprocessedItemsLogRepo = new UnprocessedItemsLogRepository(Context);
            ReportRepo = new ReportRepository(Context);
            DomainsRepo = new DomainsRepository(Context);
            CaseSettingRepo = new CaseSettingRepository(Context);
            DataLoadTaskRepo = new DataLoadTaskRepository(Context);
        }
    }
}
