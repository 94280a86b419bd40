using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model.Case;
using PrinoVex.Forensic.DataProvider.Paging;
using System.Collections.Generic;

namespace PrinoVex.Forensic.DataProvider.Repositories.Case
{
    /// <summary>
    /// Role assignment for users inside one case; the master store keeps its own user and role
    /// links.
    /// </summary>
    public interface IUserRepository : IBaseRepository<User>
    {
        /// <summary>
        /// Gets the list of Roles assigned to the User.
        /// </summary>
        /// <param name="UserID">ID of the User.</param>
        /// <param name="PagingParams">Paging Params</param>
        /// <returns>The list of assigned roles.</returns>
        PagedList<Role> GetUserRoles(long UserID, PagingParams PagingParams);

        /// <summary>
        /// Gets the list of Users that can be assigned Roles.
        /// </summary>
        /// <param name="PagingParams">Paging Params</param>
        /// <param name="FilterParams">Filter Params</param>
        /// <returns>The list of users that can be assigned roles.</returns>
        PagedList<User> GetAssignUsersWithRoles(PagingParams PagingParams, FilterParams FilterParams);

        /// <summary>
        /// Assigns new roles to the User.
        /// </summary>
        /// <param name="UserID">ID of the User to whom roles should be assigned.</param>
        /// <param name="AddedRoles">The list of Roles to be assigned to the User.</param>
        System.Threading.Tasks.Task AssignUserRoleAsync(long UserID, List<long> AddedRoles);

        /// <summary>
        /// Update the roles currently assigned to the user
        /// </summary>
        /// <param name="UserID">ID of the User whose roles have to be updated.</param>
        /// <param name="AddedRoles">The List of roles to be assigned to the user.</param>
        /// <param name="DeletedRoles">The List of roles to be revoked from the user.</param>
        System.Threading.Tasks.Task UpdateUserRolesAsync(long UserID, List<long> AddedRoles, List<long> DeletedRoles);

        /// <summary>
        /// Gets roles currently assigned to the user.
        /// </summary>
        /// <param name="UserID">ID of the User whose assigned roles have to be retrieved.</param>
        /// <returns>The list of assigned role IDs.</returns>
        System.Threading.Tasks.Task<List<long>> GetUserRolesAsync(long UserID);

        /// <summary>
        /// Gets the User along with all the roles currently asssigned the User.
        /// </summary>
        /// <param name="UserID">ID of the User.</param>
        /// <returns>Instance of the Case User.</returns>
        System.Threading.Tasks.Task<User> GetUserWithRoles(long UserID);
    }
}
