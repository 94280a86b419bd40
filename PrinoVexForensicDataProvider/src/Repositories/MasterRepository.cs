/*
 * Groups the master-level repositories behind one object. Unlike the case-level set, the
 * constructor takes no context: it creates each repository through its parameterless constructor,
 * so no shared context object is passed between them here. All repositories are built when this
 * object is constructed.
 */
using log4net;
using Newtonsoft.Json;
using PrinoVex.Forensic.DataProvider.Model.Master;
using PrinoVex.Forensic.DataProvider.Repositories.Master;

namespace PrinoVex.Forensic.DataProvider.Repositories
{
    public class MasterRepository : IMasterRepository
    {
        /// <summary>
        /// Get-only, so it can be assigned only in the constructor, while the other properties keep
        /// private setters.
        /// </summary>
        public IProjectRepository ProjectRepo { get; }
        public ICaseRepository CaseRepo { get; private set; }
        public IUserRepository UserRepo { get; private set; }
        public IDeviceRepository DeviceRepo { get; private set; }
        public IAuditLogRepository AuditLogRepo { get; private set; }
        public IRoleRepository RoleRepo { get; private set; }
        public IActivityHistoryRepository ActivityHistoryRepo { get; private set; }
        public IDataLoadPluginRepository DataLoadPluginRepo { get; private set; }
        public IDataExportPluginRepository DataExportPluginRepo { get; private set; }

        public MasterRepository()
        {
            ProjectRepo = new ProjectRepository();
            CaseRepo = new CaseRepository();
            UserRepo = new UserRepository();
            DeviceRepo = new DeviceRepository();
            AuditLogRepo = new AuditLogRepository();
            RoleRepo = new RoleRepository();
            ActivityHistoryRepo = new ActivityHistoryRepository();
            DataLoadPluginRepo = new DataLoadPluginRepository();
            DataExportPluginRepo = new DataExportPluginRepository();
        }
    }
}
