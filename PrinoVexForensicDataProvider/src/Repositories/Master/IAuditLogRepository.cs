/*
 * Extends the base audit-log repository with members that look up or assign a device or user for
 * an audit log.
 */
using PrinoVex.Forensic.DataProvider.Model.Master;
using System.Threading.Tasks;

namespace PrinoVex.Forensic.DataProvider.Repositories.Master
{
    public interface IAuditLogRepository : IBaseRepository<AuditLog>
    {
        Device GetAuditLogDeviceByID(long AuditLogID, long DeviceID);
        void AssignAuditLogDevice(long AuditLogID, long DeviceID);
        User GetAuditLogUserByID(long AuditLogID, long UserID);
        void AssignAuditLogUser(long AuditLogID, long UserID);

        /// <summary>
        /// Asynchronous counterparts of the four members above, taking the same parameters.
        /// </summary>
        Task<Device> GetAuditLogDeviceByIDAsync(long AuditLogID, long DeviceID);
        Task AssignAuditLogDeviceAsync(long AuditLogID, long DeviceID);
        Task<User> GetAuditLogUserByIDAsync(long AuditLogID, long UserID);
        Task AssignAuditLogUserAsync(long AuditLogID, long UserID);
    }
}
