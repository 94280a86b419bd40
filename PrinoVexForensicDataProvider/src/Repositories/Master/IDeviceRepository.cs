using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model.Master;
using PrinoVex.Forensic.DataProvider.Paging;

namespace PrinoVex.Forensic.DataProvider.Repositories.Master
{
    /// <summary>
    /// Extends the base device repository with two paged queries: audit logs for one device, and
    /// one user's devices narrowed by filter parameters.
    /// </summary>
    public interface IDeviceRepository : IBaseRepository<Device>
    {
        PagedList<AuditLog> GetDeviceAuditLogs(long DeviceID, PagingParams PagingParams);
        PagedList<Device> GetUserDevices(long UserID, PagingParams PagingParams, FilterParams filterParams);
    }
}
