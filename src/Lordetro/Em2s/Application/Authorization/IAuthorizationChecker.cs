namespace Lordetro.Em2s.Application.Authorization;

/// <summary>
/// Checks the permissions of the current user.
/// </summary>
public interface IAuthorizationChecker
{
    /// <summary>
    /// Whether one of the current user's roles grants the permission.
    /// </summary>
    Task<bool> IsGrantedAsync(ApplicationPermission permission);

    /// <summary>
    /// Whether one of the current user's profiles on the node or on one of its ancestors grants the
    /// permission.
    /// </summary>
    Task<bool> IsGrantedAsync(ProfilePermission permission, SecurableHierarchyNode node);

    /// <summary>
    /// Whether one of the current user's profiles, on any node, grants the permission.
    /// </summary>
    Task<bool> HasProfilePermission(ProfilePermission profilePermission);

    Task<bool> IsCurrentUserAdmin();
}
