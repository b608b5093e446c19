namespace Lordetro.Em2s.Application.Foundation.Hierarchy;

using FendaVia.Em2s;
using FendaVia.Em2s.Entities;
using FendaVia.Em2s.Hierarchies;

using System;
using System.Collections.Generic;
using System.Linq;
using Lordetro.Em2s.Application.Hierarchy;

/// <summary>
/// Serves the workspace tree built level by level from the root on first request and kept in the
/// shared node cache; a node outside it is built two levels deep.
/// </summary>
internal class WorkspaceHierarchyContentProvider : HierarchyContentProviderBase
{
    public WorkspaceHierarchyContentProvider(IEntityService entityService,
                                             HierarchyDefinition hierarchyDefinition,
                                             IEnumerable<HierarchyRootEntityRegistration> hierarchyRootEntityRegistrations,
                                             IEnumerable<HierarchyNavigationEntityRegistration> hierarchyNavigationEntityRegistrations,
                                             HierarchyNodeCache hierarchyNodeCache)
        : base(entityService, hierarchyDefinition, hierarchyRootEntityRegistrations, hierarchyNavigationEntityRegistrations, hierarchyNodeCache)
    {
    }

    public override HierarchyNodeView GetNode(Guid id, IHierarchyView view)
    {
        var cachedHierarchyNode = HierarchyNodeCache.GetHierarchyNodeViewById(hierarchyDefinition, id);

        // The tree is built from the root once per version, so that a node under a root has its
        // ancestors and its whole subtree.
        if (cachedHierarchyNode == null && !HierarchyNodeCache.TryGetRootNode(hierarchyDefinition, out _))
        {
            GetRootNode(view, true);
            cachedHierarchyNode = HierarchyNodeCache.GetHierarchyNodeViewById(hierarchyDefinition, id);
        }

        if (cachedHierarchyNode != null)
        {
            return view.Filter(cachedHierarchyNode);
        }

        // A node outside the tree is built from the requested entity, then cached before
        // filtering, so the cache always holds the unfiltered view.
        var hierarchyNodeView = CreateHierarchyNodeView(id);

        HierarchyNodeCache.AddOrUpdateHierarchyNodeViewToCache(hierarchyDefinition, hierarchyNodeView);

        return view.Filter(hierarchyNodeView);
    }

    public override HierarchyNodeView GetRootNode(IHierarchyView view)
    {
        return GetRootNode(view, true);
    }

    protected override IEnumerable<Type> GetRootTypesToQuery()
    {
        return GetRootEntityTypes();
    }

    protected override IEnumerable<Type> GetChildrenTypesToQuery()
    {
        return new[] { typeof(EntityBase) };
    }

    private HierarchyNodeView CreateHierarchyNodeView(Guid id)
    {
        var rootNode = new WorkspaceEntityHierarchyNode(entityService.FindById<EntityBase>(id), null, null);
        AddChildren(rootNode, false);

        // Children of the first level are expanded once more so the client can tell which
        // grandchildren exist; deeper levels are left unbuilt to avoid following references back
        // up.
        foreach (var childEntityNode in rootNode.Children.OfType<EntityHierarchyNode>())
        {
            AddChildren(childEntityNode, false);
        }

        // Assigned only after the children are added, so the definition is set on the finished
        // node before it is wrapped in a view.
        rootNode.Hierarchy = hierarchyDefinition;

        return HierarchyNodeView.CreateFrom(rootNode);
    }
}
