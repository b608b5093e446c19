namespace Lordetro.Em2s.Application.Foundation.Hierarchy;

using FendaVia.Em2s;
using FendaVia.Em2s.Entities;
using FendaVia.Em2s.Hierarchies;

using System;
using System.Collections.Generic;
using System.Linq;
using Lordetro.Em2s.Application.Hierarchy;

/// <summary>
/// Serves workspace nodes one entity at a time, each built two levels deep on first request and
/// then kept in the shared node cache.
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
        // This hierarchy cannot be built from the root
        // Building it from the root will cause circular references, especially for navigator-expandable nodes as it will try to build
        // nodes from entities that might have references to it
        var cachedHierarchyNode = HierarchyNodeCache.GetHierarchyNodeViewById(hierarchyDefinition, id);

        if (cachedHierarchyNode != null)
        {
            return view.Filter(cachedHierarchyNode);
        }

        // On a cache miss the node is built from the requested entity rather than the root, then
        // cached before filtering, so the cache always holds the unfiltered view.
        var hierarchyNodeView = CreateHierarchyNodeView(id);

        HierarchyNodeCache.AddOrUpdateHierarchyNodeViewToCache(hierarchyDefinition, hierarchyNodeView);

        return view.Filter(hierarchyNodeView);
    }

    public override HierarchyNodeView GetRootNode(IHierarchyView view)
    {
        return GetRootNode(view, false);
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
