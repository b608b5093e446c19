using System.Security.Claims;

namespace Lordetro.Em2s.Application.Authorization;

/// <summary>
/// What a user is given: roles, and profiles on hierarchy nodes.
/// </summary>
public class UserAuthorizationInfo
{
    private UserAuthorizationInfo(ClaimsPrincipal? user, RoleDefinition[] roles, HierarchyNodeProfileDefinitions[] profiles)
    {
        User = user;
        Roles = roles;
        Profiles = profiles;
    }

    public ClaimsPrincipal? User { get; }

    public RoleDefinition[] Roles { get; }

    public HierarchyNodeProfileDefinitions[] Profiles { get; }

    public bool IsAdministrator => Roles.Any(role => role.IsAdminRole);

    public static UserAuthorizationInfo Create(ClaimsPrincipal? user, RoleDefinition[] roles, HierarchyNodeProfileDefinitions[] profiles)
    {
        return new UserAuthorizationInfo(user, roles, profiles);
    }

    public bool IsEmpty()
    {
        return Roles.Length == 0 && Profiles.Length == 0;
    }

    /// <summary>
    /// The profiles held on each node, those of several entries for one node together.
    /// </summary>
    public IReadOnlyDictionary<Guid, ProfileDefinition[]> GetProfilesByNodeIdDictionary()
    {
        return Profiles.GroupBy(profiles => profiles.NodeId)
            .ToDictionary(node => node.Key, node => node.SelectMany(profiles => profiles.Profiles ?? []).ToArray());
    }
}
