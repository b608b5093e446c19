/*
 * Builds, on first use, a map from each profile definition the current user holds to the ids of
 * the workspace hierarchy nodes it covers: the node where it was granted plus every node below it.
 * Construction does no work. The first read of Instance runs Build through Lazy, and later reads
 * return the same cache object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s.Hierarchies;
using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.Foundation.Authorization;
using Lordetro.Em2s.Application.Foundation.UserManagement;
using Lordetro.Em2s.Application.Hierarchy;

namespace Lordetro.Em2s.Application.Foundation.Hierarchy;

internal class CurrentUserProfilesByNodeIdCacheLazyBuilder
{
    private readonly IHierarchyService hierarchyService;
    private readonly CurrentUserAuthorizationInfoCache userAuthorizationInfoCache;
    private readonly Lazy<CurrentUserProfilesByNodeCache> lazyCache;

    public CurrentUserProfilesByNodeIdCacheLazyBuilder(
        IHierarchyService hierarchyService,
        CurrentUserAuthorizationInfoCache userAuthorizationInfoCache)
    {
        this.hierarchyService = hierarchyService;
        this.userAuthorizationInfoCache = userAuthorizationInfoCache;

        // In Lazy's default thread-safe mode, Build runs at most once per builder. An exception it
        // throws is cached and rethrown on every later read of Instance.
        lazyCache = new Lazy<CurrentUserProfilesByNodeCache>(Build);
    }

    public CurrentUserProfilesByNodeCache Instance => lazyCache.Value;

    private CurrentUserProfilesByNodeCache Build()
    {
        // Build needs the user info cache to be filled for this flow; without it there is no
        // profile list to expand.
        if (userAuthorizationInfoCache.Current is null)
        {
            throw new NotSupportedException(
                "Expected to work with the user info cache, if it was removed or disabled, reconsider this implementation");
        }

        if (userAuthorizationInfoCache.Current.IsAdministrator)
        {
            // Isn't necessary to calculate it.
            return CurrentUserProfilesByNodeCache.CreateEmptyCache();
        }

        var definition = hierarchyService.GetDefinition(DefaultHierarchyDefinitions.WorkspaceHierarchy);
        var root = hierarchyService.GetRootNode(definition);
        return new CurrentUserProfilesByNodeCache(CreateCacheFromUserPermissionToDescendants(root));
    }

    private Dictionary<ProfileDefinition, HashSet<Guid>> CreateCacheFromUserPermissionToDescendants(HierarchyNodeView root)
    {
        var userAuthInfo = userAuthorizationInfoCache.Current;
        var descendantsProfilesById =
            new Dictionary<ProfileDefinition, HashSet<Guid>>(ProfileDefinitionIdComparer.Instance);

        foreach (var nodeProfileDefinitions in userAuthInfo.Profiles)
        {
            var node = root.Find(nodeProfileDefinitions.NodeId);

            // Grants on nodes that cannot be found under the workspace root add nothing.
            if (node is null)
            {
                continue;
            }

            // The ids are materialized once because they are merged into the set of every profile
            // on this node. Example: profile P granted on node A, which has children B and C, and
            // again on leaf D elsewhere, yields P -> {A, B, C, D}. Repeated ids collapse in the
            // HashSet.
            var nodeIds = GetDescendantNodeIds(node).ToArray();

            foreach (var profileDefinition in nodeProfileDefinitions.Profiles)
            {
                if (descendantsProfilesById.TryGetValue(profileDefinition, out var descendantNodeIds))
                {
                    descendantNodeIds.UnionWith(nodeIds);
                }
                else
                {
                    descendantsProfilesById[profileDefinition] = new HashSet<Guid>(nodeIds);
                }
            }
        }

        return descendantsProfilesById;
    }

    /// <summary>
    /// Yields in pre-order: the node itself first, then each child's subtree depth-first.
    /// </summary>
    private IEnumerable<Guid> GetDescendantNodeIds(HierarchyNodeView node)
    {
        yield return node.Id;

        if (!node.HasChildren)
        {
            yield break;
        }

        foreach (var child in node.Children)
        {
            foreach (var descendantId in GetDescendantNodeIds(child))
            {
                yield return descendantId;
            }
        }
    }
}
