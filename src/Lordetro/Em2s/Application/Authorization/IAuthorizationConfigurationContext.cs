using FendaVia.Em2s;

namespace Lordetro.Em2s.Application.Authorization;

/// <summary>
/// Registers the built-in profiles and roles, keyed by the name of their enum member.
/// </summary>
public interface IAuthorizationConfigurationContext
{
    void AddProfile(Enum profile, LocalizableString displayName, params ProfilePermission[] permissions);

    void AddRole(Enum role, LocalizableString displayName, params ApplicationPermission[] permissions);

    void GrantPermissionsForProfile(Enum profile, params ProfilePermission[] permissions);

    void GrantPermissionsForRole(Enum role, params ApplicationPermission[] permissions);

    /// <summary>
    /// Makes the permission available to custom profiles without giving it to a built-in one.
    /// </summary>
    void RegisterPermission(ProfilePermission permission);
}
