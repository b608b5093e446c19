namespace Lordetro.Em2s.Application.Foundation.UserManagement;

using Nito.AsyncEx;
using FendaVia.Em2s.Hierarchies;
using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.Hierarchy;
using Lordetro.Em2s.Application.Web.API.Identity;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

/// <summary>
/// Computes once per instance what the current user may manage and caches the results per node.
/// Later changes to the user's rights are not picked up by the same instance.
/// </summary>
internal class CurrentUserManageablePermissions : ICurrentUserManageablePermissions
{
    private static readonly HashSet<ProfilePermission> EmptyPermissionsHashset = [];
    private readonly IUserAuthorizationInfoProvider userAuthorizationInfoProvider;
    private readonly IHierarchyService hierarchyService;
    private readonly IIdentityService identityService;
    private readonly IAuthorizationProvider authorizationProvider;
    private readonly AsyncLock buildLock = new AsyncLock();

    private ConcurrentDictionary<Guid, CurrentUserNodeProfileInfo> cachedNodePermissions = new();
    private HierarchyDefinition hierarchy;
    private bool initialized;
    private UserAuthorizationInfo currentUserAuthorizationInfo;
    private ProfileDefinition[] allProfilesPermissions;

    public CurrentUserManageablePermissions(
        IUserAuthorizationInfoProvider userAuthorizationInfoProvider,
        IHierarchyService hierarchyService,
        IIdentityService identityService,
        IAuthorizationProvider authorizationProvider)
    {
        this.userAuthorizationInfoProvider = userAuthorizationInfoProvider;
        this.hierarchyService = hierarchyService;
        this.identityService = identityService;
        this.authorizationProvider = authorizationProvider;
        allProfilesPermissions = Array.Empty<ProfileDefinition>();
    }

    private bool IsAdmin => currentUserAuthorizationInfo.IsAdministrator;

    /// <summary>
    /// Check if the current user can manage the other user based on his non-hierarchical roles
    /// </summary>
    public async Task<bool> CanManage(RoleDefinition[] otherUserRoles)
    {
        await InitializeIfNecessary();

        if (IsAdmin)
        {
            return true;
        }

        // Rule: every role of the other user must also be held by the current user, and an admin
        // role is never manageable by a non-admin. An empty role array returns true.
        var currentUserRolesHashSet = currentUserAuthorizationInfo.Roles.ToHashSet();

        foreach (var otherRole in otherUserRoles)
        {
            if (otherRole.IsAdminRole)
            {
                return false;
            }

            if (!currentUserRolesHashSet.Contains(otherRole))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Check if the current user can manage the other user profiles in the hierarchy
    /// The current user must have manager role and the current user profile nodes
    /// must be above at least one of the other user profiles nodes
    /// </summary>
    public async Task<CanManageNodeProfileResult> CanManage(HierarchyNodeProfileDefinitions otherNodeProfiles)
    {
        await InitializeIfNecessary();

        // Administrators can manage every profile on any node, and the hierarchy and cache are
        // never loaded for them.
        if (IsAdmin)
        {
            return new CanManageNodeProfileResult(true, true, otherNodeProfiles.NodeId, allProfilesPermissions);
        }

        // Get all user profiles on queried node
        var currentUserInfo = GetCurrentUserPermissionsOnNode(otherNodeProfiles, hierarchy);

        var hasAccessToCurrentUserNode = currentUserInfo.HasAccessToCurrentUserNode;

        // Check if the user has permission to manage users on the hierarchy target node
        if (!ContainsUserManagerPermissions(currentUserInfo.ProfileDefinitions))
        {
            return CanManageNodeProfileResult.CreateNonManageableResult(otherNodeProfiles.NodeId, hasAccessToCurrentUserNode);
        }

        // Profiles are compared by Id. Managing is allowed only when every profile the other user
        // has on the node is among the current user's effective profiles there.
        var notAssignableProfiles = otherNodeProfiles.Profiles.Except(currentUserInfo.ProfileDefinitions, ProfileDefinitionIdComparer.Instance).ToArray();

        return new CanManageNodeProfileResult(!notAssignableProfiles.Any(), hasAccessToCurrentUserNode, otherNodeProfiles.NodeId, currentUserInfo.ProfileDefinitions);
    }

    public async Task<CanManageNodeProfileResult[]> GetManageablePermissionsPerNodes(IEnumerable<HierarchyNodeProfileDefinitions> otherNodesProfiles)
    {
        await InitializeIfNecessary();

        // All the calls run against one shared cache. The ConcurrentDictionary keeps concurrent
        // adds consistent, and an entry for the same node may be computed twice, with the last
        // write winning.
        return await Task.WhenAll(otherNodesProfiles.Select(p => this.CanManage(p)).ToArray());
    }

    /// <summary>
    /// Create the cached node permissions storage by preloading permissions from the current user profiles nodes and their descendants
    /// </summary>
    private static ConcurrentDictionary<Guid, CurrentUserNodeProfileInfo> InitializeCachedNodePermissionsWithCurrentUserNodes(IHierarchyService hierarchyService,
    HierarchyDefinition hierarchy,
    UserAuthorizationInfo currentUserAuthorizationInfo)
    {
        // Seeds the cache with every node where the user has a profile directly, each marked as
        // accessible. Its value is that node's profiles plus those inherited from ancestors.
        var userProfilesOnNodes = currentUserAuthorizationInfo.GetProfilesByNodeIdDictionary();
        var nodeIdsWithUserProfiles = userProfilesOnNodes.Keys.ToArray();
        var cachedNodePermissions = new ConcurrentDictionary<Guid, CurrentUserNodeProfileInfo>();

        foreach (var nodeGuid in nodeIdsWithUserProfiles)
        {
            var allProfilesFromNodeAndAncestors = Array.Empty<ProfileDefinition>();
            var node = hierarchyService.GetNode(hierarchy, nodeGuid);

            // A node missing from the hierarchy is still cached, with no profiles, so later
            // lookups do not search the hierarchy again.
            if (node != null)
            {
                // Getting this at once makes it easier to know what's true or false and what's granted on the node
                allProfilesFromNodeAndAncestors = node.GetAggregatedPermissionsFromAncestors(userProfilesOnNodes);
            }

            var cachedValue = new CurrentUserNodeProfileInfo(allProfilesFromNodeAndAncestors, true);

            cachedNodePermissions.AddOrUpdate(nodeGuid, cachedValue, (_, _) => cachedValue);
        }

        return cachedNodePermissions;
    }

    private async Task InitializeAsync()
    {
        // Checked again under the lock, so callers that were waiting on the first initialization
        // do not repeat it.
        if (initialized)
        {
            return;
        }

        currentUserAuthorizationInfo =
            await this.userAuthorizationInfoProvider.GetUserAuthorizationInfoAsync(identityService.CurrentUser);

        // An empty filter is passed, and the result is used as the full profile list that
        // administrators get.
        allProfilesPermissions = await authorizationProvider.GetProfilesAsync([]);

        if (!currentUserAuthorizationInfo.IsAdministrator)
        {
            hierarchy = hierarchyService.GetDefinition(DefaultHierarchyDefinitions.NavigationHierarchy);

            cachedNodePermissions =
                InitializeCachedNodePermissionsWithCurrentUserNodes(hierarchyService, hierarchy, this.currentUserAuthorizationInfo);
        }

        initialized = true;
    }

    /// <summary>
    /// Return the current user permissions for the requested user roles in the requested hierarchy node.
    /// The returned node's definition can be different that the current user nodes when the current user is not still assigned to a node is the hierarchy, but some of it's parent nodes ARE assigned to him.
    /// In this case, it means the current user can manage the children of the hierarchy, but the definition is the one from the highest node in the hierarchy of the current user(particularly the "All Profiles" node).
    /// </summary>
    private CurrentUserNodeProfileInfo GetCurrentUserPermissionsOnNode(HierarchyNodeProfileDefinitions otherUserProfiles, HierarchyDefinition requestedHierarchy)
    {
        // Once a node is cached its value is final. The same object is shared by every later
        // request for that node.
        if (cachedNodePermissions.TryGetValue(otherUserProfiles.NodeId, out var nodeCurrentUserProfileInfoInCache))
        {
            return nodeCurrentUserProfileInfoInCache;
        }

        IReadOnlyList<ProfileDefinition> permissions = Array.Empty<ProfileDefinition>();
        var hasAccessToCurrentUserNode = false;

        // Node is not in cache, the hierarchy must not be the requested hierarchy
        var currentUserNodeInTargetHierarchy = hierarchyService.GetNode(requestedHierarchy, otherUserProfiles.NodeId);

        if (currentUserNodeInTargetHierarchy != null)
        {
            var aggregatedPermissionsFromAncestors = GetAggregatedPermissionsFromAncestors(currentUserNodeInTargetHierarchy);

            permissions = aggregatedPermissionsFromAncestors.ProfileDefinitions;
            hasAccessToCurrentUserNode |= aggregatedPermissionsFromAncestors.HasAccessToCurrentUserNode;
        }

        var cachedValue = new CurrentUserNodeProfileInfo(permissions, hasAccessToCurrentUserNode);

        cachedNodePermissions.AddOrUpdate(otherUserProfiles.NodeId, cachedValue, (_, _) => cachedValue);

        return cachedValue;
    }

    private CurrentUserNodeProfileInfo GetAggregatedPermissionsFromAncestors(HierarchyNodeView node)
    {
        var profilesFromCache = new List<ProfileDefinition>();

        var hasAccessToCurrentUserNode = false;
        var ancestors = node.GetAncestors();

        // Only ancestors that are already cached contribute, meaning the user's own nodes seeded
        // at startup and nodes computed earlier.
        foreach (var ancestor in ancestors.Nodes)
        {
            if (cachedNodePermissions.TryGetValue(ancestor.Id, out var ancestorCurrentUserProfileInfo))
            {
                profilesFromCache.AddRange(ancestorCurrentUserProfileInfo.ProfileDefinitions);

                // Only the current user's own nodes pass access on to the nodes under them; a node
                // cached as accessible because a user node lies below it does not.
                hasAccessToCurrentUserNode |= currentUserAuthorizationInfo.Profiles.Any(p => p.NodeId == ancestor.Id);
            }
        }

        // If the current user nodes are not in the selected hierarchy, you still have to know
        // if the other user node is still manageable by the current user (only linked to one of his nodes)
        if (!hasAccessToCurrentUserNode)
        {
            // Falls back to checking whether any of the current user's nodes lies under this node.
            hasAccessToCurrentUserNode = HasAccessToAtLeastOneCurrentUserNode(node);
        }

        // Distinct by id
        var allProfiles = profilesFromCache.GroupBy(p => p.Id).Select(g => g.First()).ToArray();

        return new CurrentUserNodeProfileInfo(allProfiles, hasAccessToCurrentUserNode);
    }

    private bool HasAccessToAtLeastOneCurrentUserNode(HierarchyNodeView otherUserNode)
    {
        // This is still reached before initialization has run, and it answers false rather than
        // failing.
        if (currentUserAuthorizationInfo == null)
        {
            // Unknown : not initialized
            return false;
        }

        foreach (var currentUserProfiles in currentUserAuthorizationInfo.Profiles)
        {
            if (otherUserNode.Find(currentUserProfiles.NodeId) != null)
            {
                return true;
            }
        }

        return false;
    }

    private async Task InitializeIfNecessary()
    {
        // Skips the lock once initialized. A caller that sees false waits on the lock, and
        // InitializeAsync checks the flag again.
        if (!initialized)
        {
            using (await this.buildLock.LockAsync())
            {
                await this.InitializeAsync();
            }
        }
    }

    private bool ContainsUserManagerPermissions(IReadOnlyList<ProfileDefinition> profilePermissionsOnNode)
    {
        if (profilePermissionsOnNode == null)
        {
            return false;
        }

        // A node counts as manageable only if at least one effective profile on it carries the
        // ManageUser permission.
        return profilePermissionsOnNode.Any(p => p.Permissions.Contains(PlatformHierarchicalPermissions.ManageUser));
    }

    /// <summary>
    /// Holds node's permissions and whether the current user can access them.
    /// </summary>
    private class CurrentUserNodeProfileInfo
    {
        public CurrentUserNodeProfileInfo(IReadOnlyList<ProfileDefinition> profileDefinitions,
        bool hasAccessToCurrentUserNode)
        {
            // A null list becomes an empty one, so callers can enumerate it without a null check.
            this.ProfileDefinitions = profileDefinitions ?? [];
            this.HasAccessToCurrentUserNode = hasAccessToCurrentUserNode;
        }

        public IReadOnlyList<ProfileDefinition> ProfileDefinitions { get; }

        /// <summary>
        /// True if the current user HAS access to the profile's node, or if
        /// SOME OF the current user nodes are available on the current hierarchy.
        /// In other words, if the requested user's profile node are among the current user hierarchy nodes.
        /// </summary>
        public bool HasAccessToCurrentUserNode { get; }
    }
}
