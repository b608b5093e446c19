/*
 * Answers whether the current user holds a given profile permission at a given hierarchy node,
 * using a map from each profile definition to the set of node ids where that profile applies. A
 * check succeeds when any profile whose node set contains the node also holds the permission,
 * searched recursively through the profile's permission set.
 */
using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.Foundation.Authorization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lordetro.Em2s.Application.Foundation.Hierarchy;

internal class CurrentUserProfilesByNodeCache
{
    /// <summary>
    /// Shared map with no profiles, so every check on a cache built from it returns false.
    /// </summary>
    private static readonly IReadOnlyDictionary<ProfileDefinition, HashSet<Guid>> EmptyCache = new Dictionary<ProfileDefinition, HashSet<Guid>>();
    private readonly IReadOnlyDictionary<ProfileDefinition, HashSet<Guid>> nodeIdByProfileDefinition;

    public CurrentUserProfilesByNodeCache(IReadOnlyDictionary<ProfileDefinition, HashSet<Guid>> nodeIdByProfileDefinition)
    {
        this.nodeIdByProfileDefinition = nodeIdByProfileDefinition;
    }

    public static CurrentUserProfilesByNodeCache CreateEmptyCache()
    {
        return new CurrentUserProfilesByNodeCache(EmptyCache);
    }

    public bool HasProfilePermission(ProfilePermission profilePermission, Guid nodeId)
    {
        return ContainsPermissionRecursively(nodeIdByProfileDefinition, profilePermission, nodeId);
    }

    private static bool ContainsPermissionRecursively(IEnumerable<KeyValuePair<ProfileDefinition, HashSet<Guid>>> source, PermissionDefinition permission, Guid nodeId)
    {
        // Both conditions must hold for the same profile: a profile with the permission at another
        // node does not count.
        return source.Any(p => p.Value.Contains(nodeId) && p.Key.Permissions.ContainsPermissionRecursively(permission));
    }
}
