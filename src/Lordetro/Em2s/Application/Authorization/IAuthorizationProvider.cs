namespace Lordetro.Em2s.Application.Authorization;

/// <summary>
/// The roles, and the profiles: built-in ones and those the users defined. A lookup with no name
/// gives all of them; unknown names are left out.
/// </summary>
public interface IAuthorizationProvider
{
    Task<ProfileDefinition[]> GetProfilesAsync(params string[] filter);

    Task<RoleDefinition[]> GetRolesAsync(params string[] filter);

    /// <summary>
    /// <see cref="RoleDefinition.NoneRole"/> for an unknown name.
    /// </summary>
    Task<RoleDefinition> GetRoleAsync(string role);
}
