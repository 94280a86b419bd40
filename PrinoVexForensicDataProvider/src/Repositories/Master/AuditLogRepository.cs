/*
 * Reads and writes the link rows that tie audit log entries to devices and to users, using the
 * context supplied by the base master repository. The lookup methods filter the AuditLogDevice or
 * AuditLogUser link set on both IDs and project its navigation property, so the entity comes back
 * only if that exact pair is linked. The assign methods build a new link row, mark it Added and
 * save at once. Each synchronous method has an async twin with the same query or insert, differing
 * only in the awaited EF Core call.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using System;
using PrinoVex.Forensic.DataProvider.Repositories;
using PrinoVex.Forensic.DataProvider.Model.Master;
using PrinoVex.Forensic.DataProvider.Model.Master.Relationships;

namespace PrinoVex.Forensic.DataProvider.Repositories.Master
{
    public class AuditLogRepository : BaseMasterRepository<AuditLog>, IAuditLogRepository
    {
        public AuditLogRepository()
        {
        }

        /// <summary>
        /// Yields null when no link row matches both IDs, even if the device itself exists; the
        /// projection lets EF Core load the device through the link without a separate Include.
        /// </summary>
        public Device GetAuditLogDeviceByID(long AuditLogID, long DeviceID)
        {
            return GetDbContext().Set<AuditLogDevice>().Where(AuditLogDevice => AuditLogDevice.AuditLogID == AuditLogID && AuditLogDevice.DeviceID == DeviceID).Select(AuditLogDevice => AuditLogDevice.Device).FirstOrDefault();
        }

        public void AssignAuditLogDevice(long AuditLogID, long DeviceID)
        {
            AuditLogDevice m_AuditLogDevice = new AuditLogDevice()
            {
                AuditLogID = AuditLogID,
                DeviceID = DeviceID
            };

            var m_DbContext = GetDbContext();
            // Marking the entry Added attaches just this new link row for insert, without loading
            // the audit log or device entities.
            m_DbContext.Entry(m_AuditLogDevice).State = EntityState.Added;
            // Saves every pending change tracked by the context returned here, not only this row.
            m_DbContext.SaveChanges();
        }

        public User GetAuditLogUserByID(long AuditLogID, long UserID)
        {
            return GetDbContext().Set<AuditLogUser>().Where(AuditLogUser => AuditLogUser.AuditLogID == AuditLogID && AuditLogUser.UserID == UserID).Select(AuditLogUser => AuditLogUser.User).FirstOrDefault();
        }

        public void AssignAuditLogUser(long AuditLogID, long UserID)
        {
            AuditLogUser m_AuditLogUser = new AuditLogUser()
            {
                AuditLogID = AuditLogID,
                UserID = UserID
            };

            var m_DbContext = GetDbContext();
            m_DbContext.Entry(m_AuditLogUser).State = EntityState.Added;
            m_DbContext.SaveChanges();
        }

        public async Task<Device> GetAuditLogDeviceByIDAsync(long AuditLogID, long DeviceID)
        {
            return await GetDbContext().Set<AuditLogDevice>().Where(AuditLogDevice => AuditLogDevice.AuditLogID == AuditLogID && AuditLogDevice.DeviceID == DeviceID).Select(AuditLogDevice => AuditLogDevice.Device).FirstOrDefaultAsync();
        }

        public async Task AssignAuditLogDeviceAsync(long AuditLogID, long DeviceID)
        {
            AuditLogDevice m_AuditLogDevice = new AuditLogDevice()
            {
                AuditLogID = AuditLogID,
                DeviceID = DeviceID
            };

            var m_DbContext = GetDbContext();
            m_DbContext.Entry(m_AuditLogDevice).State = EntityState.Added;
            // Awaiting before returning means the caller's task completes only after the insert
            // has been committed.
            await m_DbContext.SaveChangesAsync();
        }

        public async Task<User> GetAuditLogUserByIDAsync(long AuditLogID, long UserID)
        {
            return await GetDbContext().Set<AuditLogUser>().Where(AuditLogUser => AuditLogUser.AuditLogID == AuditLogID && AuditLogUser.UserID == UserID).Select(AuditLogUser => AuditLogUser.User).FirstOrDefaultAsync();
        }

        public async Task AssignAuditLogUserAsync(long AuditLogID, long UserID)
        {
            AuditLogUser m_AuditLogUser = new AuditLogUser()
            {
                AuditLogID = AuditLogID,
                UserID = UserID
            };

            var m_DbContext = GetDbContext();
            m_DbContext.Entry(m_AuditLogUser).State = EntityState.Added;
            await m_DbContext.SaveChangesAsync();
        }
    }
}
