/*
 * Narrows a hierarchy tree to the part the current user may see. Filter blocks on the async path.
 * Admins, and users assigned to the root, get the root unchanged. Otherwise a breadth-first walk
 * collects the topmost assigned nodes and prunes branches with no assigned node. The hits are
 * rebuilt as one node, or placed under a default root. The assigned node ids come from
 * GetUserAssignedNodes, which subclasses override to narrow the set by permission.
 */
namespace Lordetro.Em2s.Application.Foundation.Hierarchy
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.Extensions.Options;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Hierarchies;
    using Lordetro.Em2s.Application.Authorization;
    using Lordetro.Em2s.Application.Hierarchy;
    using Lordetro.Em2s.Application.Web.API.Identity;
    using FendaVia.Em2s.Runtime.Configuration;

    internal class UserFilteredHierarchyView : IHierarchyView
    {
        protected readonly IAuthorizationChecker authorizationChecker;
        protected readonly IIdentityService identityService;
        private readonly Em2sRuntimeConfiguration runtimeConfiguration;
        protected readonly IUserAuthorizationInfoProvider userAuthorizationInfoProvider;

        public UserFilteredHierarchyView(IAuthorizationChecker authorizationChecker,
                                         IUserAuthorizationInfoProvider userAuthorizationInfoProvider,
                                         IIdentityService identityService,
                                         IOptions<Em2sRuntimeConfiguration> runtimeConfiguration)
        {
            this.authorizationChecker = authorizationChecker;
            this.userAuthorizationInfoProvider = userAuthorizationInfoProvider;
            this.identityService = identityService;
            this.runtimeConfiguration = runtimeConfiguration.Value;
        }

        public HierarchyNodeView Filter(HierarchyNodeView root)
        {
            // Waits for FilterAsync to finish so that this method can return the filtered node
            // directly.
            return AsyncHelper.RunSynchronously(() => FilterAsync(root));
        }

        private async Task<HierarchyNodeView> FilterAsync(HierarchyNodeView root)
        {
            // Admins skip the assignment lookup and see the whole tree.
            if (await authorizationChecker.IsCurrentUserAdmin())
            {
                return root;
            }

            var visibleNodesForUser = await GetUserAssignedNodes();

            // An assignment on the root covers everything below it, so no walk is needed.
            if (visibleNodesForUser.Contains(root.Id))
            {
                return root;
            }

            var visibleNodes = IdentifyVisibleNodes(root, visibleNodesForUser);

            return CreateHierarchyNodeView(visibleNodes);
        }

        /// <summary>
        /// In this breadth-first walk an assigned node is collected but not descended into, because
        /// its whole subtree comes with it. A node that is not assigned and has no children is
        /// dropped.
        /// </summary>
        private List<HierarchyNodeView> IdentifyVisibleNodes(HierarchyNodeView root, IReadOnlyCollection<Guid> userAssignedNodes)
        {
            var nodesToFilter = new Queue<HierarchyNodeView>();

            nodesToFilter.Enqueue(root);
            var visibleNodes = new List<HierarchyNodeView>();

            while (nodesToFilter.Count > 0)
            {
                var currentNode = nodesToFilter.Dequeue();

                if (userAssignedNodes.Contains(currentNode.Id))
                {
                    visibleNodes.Add(currentNode);
                    continue;
                }

                if (!currentNode.HasChildren)
                {
                    continue;
                }

                // Children are queued only when currentNode.Find returns a node for at least one
                // assigned id; otherwise the whole branch is discarded.
                if (userAssignedNodes.Select(currentNode.Find).Any(node => node != null))
                {
                    currentNode.Children.ForEach(c => nodesToFilter.Enqueue(c));
                }
            }

            return visibleNodes;
        }

        /// <summary>
        /// No hits yields null, meaning the user sees nothing. One hit becomes its own root.
        /// Several hits are gathered under one default root made by CreateDefaultRootNode.
        /// </summary>
        private HierarchyNodeView CreateHierarchyNodeView(List<HierarchyNodeView> visibleNodes)
        {
            switch (visibleNodes.Count)
            {
                case 0:
                    return null;
                case 1:
                    return HierarchyNodeView.CreateFrom(visibleNodes[0].Node);
                default:
                    return HierarchyNodeView.CreateFrom(visibleNodes.ConvertAll(n => n.Node).CreateDefaultRootNode());
            }
        }

        protected virtual async Task<IReadOnlyCollection<Guid>> GetUserAssignedNodes()
        {
            var userAuthorizationInfo = await userAuthorizationInfoProvider.GetUserAuthorizationInfoAsync(identityService.CurrentUser);

            if (userAuthorizationInfo is null)
            {
                // Without authorization info the user has no assigned nodes, so a non-admin ends
                // up with a null tree.
                return Array.Empty<Guid>();
            }

            // Takes the node of every profile regardless of its permissions; the HashSet drops
            // duplicates and serves the many Contains checks during the walk.
            return userAuthorizationInfo.Profiles.Select(p => p.NodeId).ToHashSet();
        }

        private static bool UserHasAccessToNode(HierarchyNodeView nodeView, IReadOnlyCollection<Guid> visibleNodesForUser) => nodeView.GetAncestors().Nodes.Any(n => visibleNodesForUser.Contains(n.Id));
    }
}
