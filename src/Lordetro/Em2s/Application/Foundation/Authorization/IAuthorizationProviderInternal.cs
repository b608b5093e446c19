using Lordetro.Em2s.Application.Authorization;

namespace Lordetro.Em2s.Application.Foundation.Authorization;

/// <summary>
/// The built-in catalogue of profiles, roles and permissions. A lookup with no name gives all;
/// unknown names are left out, or give the None definition of their kind.
/// </summary>
internal interface IAuthorizationProviderInternal
{
    Task<ProfileDefinition[]> GetProfilesAsync(params string[] filter);

    Task<RoleDefinition[]> GetRolesAsync(params string[] filter);

    Task<ProfileDefinition> GetProfileAsync(string profile);

    Task<RoleDefinition> GetRoleAsync(string role);

    Task<PermissionDefinition> GetPermissionAsync(string permission);
}
