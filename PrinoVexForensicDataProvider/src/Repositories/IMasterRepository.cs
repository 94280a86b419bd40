using PrinoVex.Forensic.DataProvider.Repositories.Master;

namespace PrinoVex.Forensic.DataProvider.Repositories
{
    /// <summary>
    /// Groups repositories over the master store, which holds data shared across cases rather than
    /// one case's contents.
    /// </summary>
    public interface IMasterRepository
    {
        #region Repositories
        /// <summary>
        /// The wrapper repo to perform database operations over the 'Project' table present in the master database.
        /// </summary>
        IProjectRepository ProjectRepo { get; }

        /// <summary>
        /// The wrapper repo to perform database operations over the 'Case' table present in the master database.
        /// </summary>
        ICaseRepository CaseRepo { get; }

        /// <summary>
        /// The wrapper repo to perform database operations over the 'User' table present in the master database.
        /// </summary>
        IUserRepository UserRepo { get; }

        /// <summary>
        /// The wrapper repo to perform database operations over the 'Device' table present in the master database.
        /// </summary>
        IDeviceRepository DeviceRepo { get; }

        /// <summary>
        /// The wrapper repo to perform database operations over the 'AuditLog' table present in the master database.
        /// </summary>
        IAuditLogRepository AuditLogRepo { get; }

        /// <summary>
        /// The wrapper repo to perform database operations over the 'Role' table present in the master database.
        /// </summary>
        IRoleRepository RoleRepo { get; }

        /// <summary>
        /// The wrapper repo to perform database operations over the 'MasterActivity' table present in the master database.
        /// </summary>
        IActivityHistoryRepository ActivityHistoryRepo { get; }

        /// <summary>
        /// The wrapper repo to perform database operations over the 'DataLoadPlugin' table present in the master database.
        /// </summary>
        IDataLoadPluginRepository DataLoadPluginRepo { get; }

        /// <summary>
        /// The wrapper repo to perform database operations over the 'DataExportPlugin' table present in the master database.
        /// </summary>
        IDataExportPluginRepository DataExportPluginRepo { get; }

        #endregion
    }
}
