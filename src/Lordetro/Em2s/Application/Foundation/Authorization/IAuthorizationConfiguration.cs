using Lordetro.Em2s.Application.Authorization;

namespace Lordetro.Em2s.Application.Foundation.Authorization;

/// <summary>
/// Contract for authorization configuration containing profiles, roles and permissions.
/// </summary>
public interface IAuthorizationConfiguration : IAuthorizationConfigurationContext
{
    /// <summary>
    /// Profile definitions keyed by string; their permissions are held in ProfilePermissions.
    /// </summary>
    IReadOnlyDictionary<string, ProfileDefinition> Profiles { get; }

    IReadOnlyDictionary<string, ProfilePermission> ProfilePermissions { get; }

    IReadOnlyDictionary<string, RoleDefinition> Roles { get; }

    IReadOnlyDictionary<string, ApplicationPermission> RolePermissions { get; }

    /// <summary>
    /// Nested child permissions of registered profile permissions that were not registered
    /// themselves, so they can still be looked up by name.
    /// </summary>
    IReadOnlyDictionary<string, ProfilePermission> UnregisteredProfilePermissions { get; }
}
