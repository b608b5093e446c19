/*
 * Narrows a hierarchy to the branches where the current user can enter time series data manually.
 * The injected default view filters first, and the remaining tree is then walked bottom-up. A node
 * survives if it has the manual data entry feature and the user holds the permission on it or an
 * ancestor, or if it lies on the path to such a node. Admins pass the permission test at every
 * node. The walk shares a set of reachable node ids, which matching nodes fill with their
 * ancestors, and the result is then trimmed at the top.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;
using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.Web.API.Hierarchy;
using Lordetro.Em2s.Application.Web.API.Identity;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;

namespace Lordetro.Em2s.Application.Foundation.Hierarchy
{
    internal class WorkspaceManualDataFilterHierarchyView : IHierarchyView
    {
        public const string Name = "em2s.WorkspaceManualDataFilter";
        private readonly IHierarchyView defaultView;
        private readonly IAuthorizationChecker authorizationChecker;
        private readonly IUserAuthorizationInfoProvider userAuthorizationInfoProvider;
        private readonly IIdentityService identityService;

        public WorkspaceManualDataFilterHierarchyView(
            IHierarchyView defaultView,
            IAuthorizationChecker authorizationChecker,
            IUserAuthorizationInfoProvider userAuthorizationInfoProvider,
            IIdentityService identityService)
        {
            this.defaultView = defaultView;
            this.authorizationChecker = authorizationChecker;
            this.userAuthorizationInfoProvider = userAuthorizationInfoProvider;
            this.identityService = identityService;
        }

        public HierarchyNodeView? Filter(HierarchyNodeView root)
        {
            var filteredRoot = defaultView.Filter(root);

            if (filteredRoot == null)
            {
                return null;
            }

            // Filter returns its value directly, so the async permission checks are run through
            // AsyncHelper.RunSynchronously.
            return AsyncHelper.RunSynchronously(() => FilterAsync(filteredRoot));
        }

        /// <summary>
        /// Trims the top of the result. No surviving children gives null, one child becomes the new
        /// root with its subtree, and two or more stay under the original root node. For a root
        /// with children A and B where only A survives, A is returned as the root.
        /// </summary>
        private static HierarchyNodeView? PrepareResultNodeView(HierarchyNodeView root, HierarchyNodeView? updatedRoot)
        {
            var updatedRootChildren = updatedRoot?.Children.ToArray() ?? Array.Empty<HierarchyNodeView>();

            return updatedRootChildren.Length switch
            {
                0 => null,
                1 => new HierarchyNodeView(updatedRootChildren[0].Node, updatedRootChildren[0].Children.ToList()),
                _ => new HierarchyNodeView(root.Node, updatedRootChildren)
            };
        }

        private static bool IsVirtualRootNode(HierarchyNodeView nodeView) =>
            nodeView.Id == VirtualRootHierarchyNode.DefaultTemporaryRootNodeId;


        /// <summary>
        /// Post-order walk: children are handled before the node itself, so by the time a node
        /// looks itself up in nodesOnReachablePaths, every matching descendant has already added
        /// its ancestors.
        /// </summary>
        private static HierarchyNodeView? TraverseAllChildrenBeforeCurrent(
            HierarchyNodeView nodeView,
            IReadOnlySet<Guid> userManualDataEntryNodeIds,
            HashSet<Guid> nodesOnReachablePaths,
            bool isAdmin)
        {
            var children = new List<HierarchyNodeView>();

            if (nodeView.HasChildren)
            {
                foreach (var child in nodeView.Children)
                {
                    var filteredChildNode = TraverseAllChildrenBeforeCurrent(child, userManualDataEntryNodeIds, nodesOnReachablePaths, isAdmin);

                    // A child is kept only if a matching node in its own subtree put its id in the
                    // set; a non-null result alone is not enough.
                    if (filteredChildNode != null && nodesOnReachablePaths.Contains(child.Id))
                    {
                        children.Add(filteredChildNode);
                    }
                }
            }

            var hasUserPermissionOnAPathNode = IsCurrentNodeOnPathUserHasManualDataEntryPermissions(nodeView, userManualDataEntryNodeIds, isAdmin);
            var hasTimeSeriesManualDataEntryFeature = nodeView.HasTimeSeriesManualDataEntry();

            // The virtual root is always kept even when nothing below it matches;
            // PrepareResultNodeView then turns a childless root into null.
            var currentNodeMetReachabilityCriteria = IsVirtualRootNode(nodeView) || nodesOnReachablePaths.Contains(nodeView.Id);
            var currentNodeMeetFilterCriteria = hasUserPermissionOnAPathNode && hasTimeSeriesManualDataEntryFeature;

            if (currentNodeMeetFilterCriteria)
            {
                // A matching node marks its ancestor path as reachable, and that is what lets the
                // nodes above it keep it.
                nodesOnReachablePaths.UnionWith(nodeView.GetAncestors().Nodes.Select(n => n.Id));
            }

            if (currentNodeMetReachabilityCriteria || currentNodeMeetFilterCriteria)
            {
                return HierarchyNodeView.CreateFrom(nodeView, children);
            }
            else
            {
                return null;
            }
        }

        private static bool IsCurrentNodeOnPathUserHasManualDataEntryPermissions(HierarchyNodeView nodeView, IReadOnlySet<Guid> userManualDataEntryNodeIds,
            bool isAdmin)
        {
            if (isAdmin)
            {
                return true;
            }

            // A permission held on any node returned by GetAncestors applies to this node.
            return nodeView.GetAncestors().Nodes.Any(n => userManualDataEntryNodeIds.Contains(n.Id));
        }

        private async Task<HierarchyNodeView?> FilterAsync(HierarchyNodeView root)
        {
            // Admin status is read once per Filter call and reused for every node.
            var isCurrentUserAdmin = await authorizationChecker.IsCurrentUserAdmin();
            var userManualDataEntryNodeIds = await GetUserNodeIdsWithManualEntryPermissions(isCurrentUserAdmin);

            var nodesOnReachablePaths = new HashSet<Guid>();

            var filteredRoot = TraverseAllChildrenBeforeCurrent(
                root, userManualDataEntryNodeIds, nodesOnReachablePaths, isCurrentUserAdmin);

            return PrepareResultNodeView(root, filteredRoot);
        }

        private async Task<IReadOnlySet<Guid>> GetUserNodeIdsWithManualEntryPermissions(bool isAdmin)
        {
            if (isAdmin)
            {
                // Admins get an empty set because the permission test never consults it for them.
                return ImmutableHashSet<Guid>.Empty;
            }

            var userAuthorizationInfo = await userAuthorizationInfoProvider.GetUserAuthorizationInfoAsync(identityService.CurrentUser);

            if (userAuthorizationInfo == null)
            {
                // Without authorization info the set is empty, so no node passes for a non-admin
                // and Filter returns null.
                return ImmutableHashSet<Guid>.Empty;
            }

            var userNodeIds = userAuthorizationInfo.Profiles.Select(p => p.NodeId);

            var manualDataEntryPermissionsNodes = new HashSet<Guid>();

            // Nodes are checked one at a time. A node that appears in several profiles is checked
            // again but stored only once.
            foreach (var nodeId in userNodeIds)
            {
                if (await authorizationChecker.IsGrantedAsync(PlatformHierarchicalPermissions.TimeSeriesManualDataEntry, new SecurableHierarchyNode(nodeId)))
                {
                    manualDataEntryPermissionsNodes.Add(nodeId);
                }
            }

            return manualDataEntryPermissionsNodes;
        }
    }
}
