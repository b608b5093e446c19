/*
 * Immutable answer for a single hierarchy node: whether the current user may manage profiles
 * there, whether they may view it, and which profiles they may assign on it.
 */
namespace Lordetro.Em2s.Application.Foundation.UserManagement;

using Lordetro.Em2s.Application.Authorization;
using System;
using System.Collections.Generic;

internal class CanManageNodeProfileResult
{
    public CanManageNodeProfileResult(bool canManageNodeProfiles, bool canView, Guid nodeId, IReadOnlyList<ProfileDefinition> manageableProfiles)
    {
        NodeId = nodeId;
        // A null list is replaced with an empty one, so callers can enumerate it without a null
        // check.
        ManageableProfiles = manageableProfiles ?? [];
        CanManage = canManageNodeProfiles;
        CanView = canView;
    }

    public bool CanManage { get; }

    public bool CanView { get; }

    public Guid NodeId { get; }

    public IReadOnlyList<ProfileDefinition> ManageableProfiles { get; }

    /// <summary>
    /// Builds the denied case, with no manageable profiles. The view flag defaults to false.
    /// </summary>
    public static CanManageNodeProfileResult CreateNonManageableResult(Guid nodeId, bool canView = false)
    {
        return new CanManageNodeProfileResult(false, canView, nodeId, Array.Empty<ProfileDefinition>());
    }
}
