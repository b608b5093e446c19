/*
 * Combined manage and view decision over several nodes, with the assignable profiles kept in a map
 * by node id. The second constructor builds that map from per-node results before it delegates to
 * the first. `GetManageableProfiles` gives an empty list for any node that is not in the map.
 */
namespace Lordetro.Em2s.Application.Foundation.UserManagement;

using Lordetro.Em2s.Application.Authorization;
using System;
using System.Collections.Generic;

internal class CanManageResult
{
    /// <summary>
    /// One empty map shared by every result that `CreateCannotManageRole` creates. Nothing in this
    /// class writes to it.
    /// </summary>
    private static readonly Dictionary<Guid, IReadOnlyList<ProfileDefinition>> Empty =
        new();

    private readonly IDictionary<Guid, IReadOnlyList<ProfileDefinition>> profilePermissionsByNodeId;

    public CanManageResult(bool canManage,
        bool canView,
        IDictionary<Guid, IReadOnlyList<ProfileDefinition>> profilePermissionsByNodeId)
    {
        CanManage = canManage;
        CanView = canView;
        // The caller's dictionary reference is kept as given.
        this.profilePermissionsByNodeId = profilePermissionsByNodeId;
    }

    public CanManageResult(bool canManage,
        bool canView,
        IEnumerable<CanManageNodeProfileResult> canManageProfileResults)
        : this(canManage,
            canView,
            UserManagementExtensions.ToProfilePermissionsByNodeDictionary(canManageProfileResults))
    {
    }

    public bool CanManage { get; }
    public bool CanView { get; }

    public static CanManageResult CreateCannotManageRole(bool canView = false)
    {
        return new CanManageResult(false, canView, Empty);
    }

    public IReadOnlyList<ProfileDefinition> GetManageableProfiles(Guid nodeId)
    {
        if (profilePermissionsByNodeId.TryGetValue(nodeId, out var manageableProfileOnNode))
        {
            return manageableProfileOnNode;
        }

        // An unknown node id yields an empty list, not null.
        return [];
    }
}
