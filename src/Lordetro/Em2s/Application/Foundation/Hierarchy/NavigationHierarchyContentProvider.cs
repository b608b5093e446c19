/*
 * Serves the navigation hierarchy through the base provider. It always loads the full subtree, so
 * every node gets indexed in the cache. Root and child queries both use the root and navigation
 * registration types.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Entities;
using FendaVia.Em2s.Hierarchies;
using Lordetro.Em2s.Application.Hierarchy;
using Lordetro.Em2s.Application.TimeSeries;

namespace Lordetro.Em2s.Application.Foundation.Hierarchy;

internal class NavigationHierarchyContentProvider : HierarchyContentProviderBase {
	public NavigationHierarchyContentProvider(
		IEntityService entityService,
		HierarchyDefinition hierarchyDefinition,
		IEnumerable<HierarchyRootEntityRegistration> hierarchyRootEntityRegistrations,
		IEnumerable<HierarchyNavigationEntityRegistration> hierarchyNavigationEntityRegistrations,
		HierarchyNodeCache hierarchyNodeCache)
		: base(entityService,
			hierarchyDefinition,
			hierarchyRootEntityRegistrations,
			hierarchyNavigationEntityRegistrations,
			hierarchyNodeCache) { }

	public override HierarchyNodeView GetRootNode(IHierarchyView view) {
		return GetRootNode(view, true);
	}

	public override HierarchyNodeView GetNode(Guid id, IHierarchyView view) {
		// A cache miss, for example before any root request or after the version changes, loads
		// the entity by id. It then builds the entity's whole subtree with one query per node and
		// caches it with all its descendants, so later requests for nodes below it hit the cache.
		HierarchyNodeView? nodeView = HierarchyNodeCache.GetHierarchyNodeViewById(hierarchyDefinition, id);
		if(nodeView is not null) {
			return view.Filter(nodeView);
		}

		//Build from scratch
		EntityHierarchyNode node = new EntityHierarchyNode(entityService.FindById<EntityBase>(id)) {
			Hierarchy = hierarchyDefinition
		};
		AddChildren(node, true);
		nodeView = HierarchyNodeView.CreateFrom(node);
		AddNodeViewAndItsChildrenIntoCache(nodeView);
		return view.Filter(nodeView);
	}


	protected override IEnumerable<Type> GetRootTypesToQuery() {
		return GetTypesToQuery();
	}

	protected override IEnumerable<Type> GetChildrenTypesToQuery() {
		return GetTypesToQuery();
	}

	private IEnumerable<Type> GetTypesToQuery() => GetRootEntityTypes().Concat(GetNavigationEntityTypes());
}
