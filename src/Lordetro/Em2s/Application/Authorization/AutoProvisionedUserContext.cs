using System.Security.Claims;

namespace Lordetro.Em2s.Application.Authorization;

/// <summary>
/// The user being provisioned, and what the handlers gave them so far.
/// </summary>
public class AutoProvisionedUserContext(ClaimsPrincipal user)
{
    public ClaimsPrincipal User { get; } = user;

    public List<AutoProvisionedProfile> AssignedProfiles { get; } = [];

    public List<Enum> AssignedRoles { get; } = [];
}

/// <summary>
/// A profile given on a node of the workspace hierarchy.
/// </summary>
public record AutoProvisionedProfile(Enum Profile, Guid HierarchyNodeId);
