using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model.Master;
using PrinoVex.Forensic.DataProvider.Model.Master.Relationships;
using PrinoVex.Forensic.DataProvider.Paging;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PrinoVex.Forensic.DataProvider.Repositories.Master
{
    /// <summary>
    /// The master user plus its role, device and case links; assign and revoke calls change those
    /// links rather than the user row.
    /// </summary>
    public interface IUserRepository : IBaseRepository<User>
    {
        /// <summary>
        /// Get a user and the specified role 
        /// </summary>
        /// <param name="UserID">ID of the user</param>
        /// <param name="RoleID">ID of the role</param>
        /// <returns></returns>
        Task<UserRole> GetUserRoleAsync(long UserID, long RoleID);

        /// <summary>
        /// Assign one or more roles to a user.
        /// </summary>
        /// <param name="UserID">ID of the user</param>
        /// <param name="RoleIDs">ID of the roles</param>
        Task AssignUserRolesAsync(long UserID, List<long> RoleIDs);
        
        /// <summary>
        /// Remove the specified role from the user.
        /// </summary>
        /// <param name="UserRole">The user-role object</param>
        Task RevokeUserRoleAsync(UserRole UserRole);

        /// <summary>
        /// Get a user and the specified device 
        /// </summary>
        /// <param name="UserID">ID of the user</param>
        /// <param name="DeviceID">ID of the device</param>
        /// <returns></returns>
        Task<UserDevice> GetUserDeviceAsync(long UserID, long DeviceID);

        /// <summary>
        /// Assign one or more devices to a user.
        /// </summary>
        /// <param name="UserID">ID of the user</param>
        /// <param name="DeviceIDs">List of device IDs</param>
        Task AssignUserDevicesAsync(long UserID, List<long> DeviceIDs);

        /// <summary>
        /// Remove the specified device from the user.
        /// </summary>
        /// <param name="userDevice">The user-device object</param>
        Task RemoveUserDeviceAsync(UserDevice userDevice);

        /// <summary>
        /// Get user profile (user details along with the user roles and devices) for the specified UserID.
        /// </summary>
        /// <param name="UserID">ID of the user</param>
        /// <returns></returns>
        Task<User> GetUserProfileAsync(long UserID);

        /// <summary>
        /// Get user's activity history (audit log).
        /// </summary>
        /// <param name="UserID">ID of the user</param>
        /// <returns></returns>
        PagedList<AuditLog> GetUserAuditLogs(long UserID, PagingParams PagingParams);

        /// <summary>
        /// Gets the user's assigned cases.
        /// </summary>
        /// <param name="UserID">The user ID.</param>
        /// <param name="PagingParams">Paging parameters.</param>
        /// <returns></returns>
        PagedList<Model.Master.Case> GetUserCases(long UserID, PagingParams PagingParams);

        /// <summary>
        /// Revokes a user's case. 
        /// </summary>
        /// <param name="UserID">The user ID.</param>
        /// <param name="CaseID">The case ID.</param>
        Task RevokeUserCaseAsync(long UserID, long CaseID);

    }
}
