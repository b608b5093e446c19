using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Identity.HttpClients;

namespace Lordetro.Em2s.Application.UserManagement;

/// <summary>
/// What the user management screens offer the current user.
/// </summary>
public class UserManagementSettings
{
    public RoleDefinition[] Roles { get; set; } = [];

    /// <summary>
    /// The ids of the roles the current user may give.
    /// </summary>
    public string[] ManageableRolesIds { get; set; } = [];

    public ProfileDefinition[] Profiles { get; set; } = [];

    /// <summary>
    /// The hierarchy whose nodes profiles are given on.
    /// </summary>
    public string HierarchyName { get; set; } = string.Empty;

    public AuthenticationMethod[] ConfiguredAuthenticationMethods { get; set; } = [];
}
