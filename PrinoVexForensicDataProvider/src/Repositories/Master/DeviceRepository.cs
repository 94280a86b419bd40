/*
 * Device repository that extends the generic base with two relationship queries, one for audit
 * logs linked to a device and one for devices linked to a user, each returned as a page.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model;
using PrinoVex.Forensic.DataProvider.Model.Master;
using PrinoVex.Forensic.DataProvider.Model.Master.Relationships;
using PrinoVex.Forensic.DataProvider.Paging;
using System.Linq;

namespace PrinoVex.Forensic.DataProvider.Repositories.Master
{
    public class DeviceRepository : BaseMasterRepository<Device>, IDeviceRepository
    {
        public DeviceRepository() : base()
        {
        }

        /// <summary>
        /// No filter parameters apply here, and the projected AuditLogDevice query goes straight to
        /// PagedList.
        /// </summary>
        public PagedList<AuditLog> GetDeviceAuditLogs(long DeviceID, PagingParams PagingParams)
        {
            return new PagedList<AuditLog>(GetDbContext().Set<AuditLogDevice>().Where(AuditLogDevice => AuditLogDevice.DeviceID == DeviceID).Select(AuditLogDevice => AuditLogDevice.AuditLog), PagingParams);
        }

        /// <summary>
        /// Builds a deferred query of the user's devices from UserDevice rows and passes it to the
        /// base GetAll as the source, along with the paging and filter parameters.
        /// </summary>
        public PagedList<Device> GetUserDevices(long UserID, PagingParams PagingParams, FilterParams filterParams)
        {
            var Devices = GetDbContext().Set<UserDevice>().Where(UserDevice => UserDevice.UserID == UserID).Select(UserDevice => UserDevice.Device);
            return GetAll(PagingParams, filterParams, Devices);
        }
    }
}
