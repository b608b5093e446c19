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
}
