using Lordetro.Em2s.Application.Authorization;

namespace Lordetro.Em2s.Application.Foundation.UserManagement;

/// <summary>
/// Helper methods to know if the current user has permissions on roles and on hierarchy profiles.
/// </summary>
internal interface ICurrentUserManageablePermissions
{
    /// <summary>
    /// True when the current user may manage a user holding these roles.
    /// </summary>
    Task<bool> CanManage(RoleDefinition[] otherUserRoles);

    /// <summary>
    /// Same check for one set of hierarchy node profiles.
    /// </summary>
    Task<CanManageNodeProfileResult> CanManage(HierarchyNodeProfileDefinitions otherNodeProfiles);

    /// <summary>
    /// Gives one result per node profile set passed in.
    /// </summary>
    Task<CanManageNodeProfileResult[]> GetManageablePermissionsPerNodes(IEnumerable<HierarchyNodeProfileDefinitions> otherNodesProfiles);
}
