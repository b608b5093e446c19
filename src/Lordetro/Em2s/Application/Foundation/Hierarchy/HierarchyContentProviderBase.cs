/*
 * Builds hierarchy node views for one hierarchy definition from entity-service queries and stores
 * them in the shared HierarchyNodeCache. GetRootNode first checks the cache. On a miss it queries
 * root-level entities of the subclass's root types, wraps them into a single root node and caches
 * it. AddChildren then fills in descendants with one parent query per node. Subclasses choose
 * which entity types are queried at each level, typically from the root and navigation
 * registrations exposed here, and each result passes through the caller's view filter before being
 * returned.
 */
using System.Diagnostics.CodeAnalysis;
using FendaVia.Em2s;
using FendaVia.Em2s.Entities;
using FendaVia.Em2s.Hierarchies;
using Lordetro.Em2s.Application.Hierarchy;
using Lordetro.Em2s.Application.TimeSeries;

namespace Lordetro.Em2s.Application.Foundation.Hierarchy;

internal abstract class HierarchyContentProviderBase {
	protected readonly HierarchyNodeCache HierarchyNodeCache;
	protected readonly IEntityService entityService;
	protected readonly HierarchyDefinition hierarchyDefinition;
	private readonly IEnumerable<HierarchyRootEntityRegistration> hierarchyRootEntityRegistrations;
	private readonly IEnumerable<HierarchyNavigationEntityRegistration> hierarchyNavigationEntityRegistrations;


	public abstract HierarchyNodeView GetNode(Guid id, IHierarchyView view);

	public abstract HierarchyNodeView GetRootNode(IHierarchyView view);

	/// <summary>
	/// Get entity types supported by the provider when performing query at root level.
	/// </summary>
	/// <returns>Returns an array of entity types to use at root level query.</returns>
	protected abstract IEnumerable<Type> GetRootTypesToQuery();

	/// <summary>
	/// Get entity types supported by the provider when performing by parent entity query.
	/// </summary>
	/// <returns>Returns an array of entity types to use by parent entity query.</returns>
	protected abstract IEnumerable<Type> GetChildrenTypesToQuery();


	protected HierarchyContentProviderBase(
		IEntityService entityService,
		HierarchyDefinition hierarchyDefinition,
		IEnumerable<HierarchyRootEntityRegistration> hierarchyRootEntityRegistrations,
		IEnumerable<HierarchyNavigationEntityRegistration> hierarchyNavigationEntityRegistrations,
		HierarchyNodeCache hierarchyNodeCache)
	{
		this.hierarchyRootEntityRegistrations = hierarchyRootEntityRegistrations;
		this.hierarchyNavigationEntityRegistrations = hierarchyNavigationEntityRegistrations;
		this.HierarchyNodeCache = hierarchyNodeCache;
		this.entityService = entityService;
		this.hierarchyDefinition = hierarchyDefinition;
	}

	protected HierarchyNodeView GetRootNode(
		IHierarchyView view,
		bool addChildrenRecursively) {
		// A cached root still goes through the view, so each caller's filter is applied to the
		// same cached tree.
		if(HierarchyNodeCache.TryGetRootNode(hierarchyDefinition, out HierarchyNodeView? cachedRootNode)) {
			return view.Filter(cachedRootNode!);
		}

		var query = new EntitiesHierarchyQuery();
		query.AddEntityType(GetRootTypesToQuery().ToArray());

		EntityBase[] rootEntities = entityService.FindSync<IEntityBase>(query)
			.OfType<EntityBase>()
			.ToArray();


		HierarchyNodeView nodeView = CreateRootHierarchyNodeViewFromEntities(rootEntities, addChildrenRecursively);

		// The root is cached even when its children were not loaded. Only the recursive case also
		// indexes every descendant by id, and lookups by id depend on that index.
		HierarchyNodeCache.AddOrUpdateRootNode(hierarchyDefinition, nodeView);
		if(addChildrenRecursively) {
			AddNodeViewAndItsChildrenIntoCache(nodeView);
		}


		return view.Filter(nodeView);
	}

	/// <summary>
	/// Recursively adds children to given node
	/// </summary>
	protected void AddChildren(
		EntityHierarchyNode node,
		bool recursive) 
	{
		// Each call makes one FindSync query: children are found by ParentEntityId and limited to
		// the subclass's child types. With recursive set, the walk is depth-first, so every node
		// in the subtree, leaves included, costs one query.
		var query = new EntitiesHierarchyQuery{ParentEntityId = node.Entity.Id};
		query.AddEntityType(GetChildrenTypesToQuery().ToArray());

		var children = entityService.FindSync<IEntityBase>(query);
		// Results that are not EntityBase are skipped by OfType.
		foreach(EntityBase childEntity in children.OfType<EntityBase>()) {
			var childNode = new WorkspaceEntityHierarchyNode(childEntity, dataSource: null!);
			node.AppendChild(childNode);
			if(recursive) {
				AddChildren(childNode, true);
			}
		}
	}

	protected IEnumerable<Type> GetNavigationEntityTypes() {
		return hierarchyNavigationEntityRegistrations.Select(t => t.EntityType);
	}

	protected IEnumerable<Type> GetRootEntityTypes() {
		return hierarchyRootEntityRegistrations.Select(t => t.EntityType);
	}

	protected void AddNodeViewAndItsChildrenIntoCache(HierarchyNodeView nodeView) {
		// Nodes are keyed by Id, so storing a node that is already cached replaces the earlier
		// entry instead of adding a second one.
		HierarchyNodeCache.AddOrUpdateHierarchyNodeViewToCache(hierarchyDefinition, nodeView);
		foreach(HierarchyNodeView child in nodeView.Children) {
			AddNodeViewAndItsChildrenIntoCache(child);
		}
	}


	/// <summary>
	/// Example: one root entity becomes the root node itself. Three entities become children of a
	/// virtual root titled Default, and zero entities give that virtual root with no children.
	/// Hierarchy is set on the entity nodes, not on the virtual root.
	/// </summary>
	private HierarchyNodeView CreateRootHierarchyNodeViewFromEntities(IReadOnlyList<EntityBase> entities, bool addChildrenRecursively) {
		if(entities.Count == 1) {
			var rootNode = new EntityHierarchyNode(entities[0]);
			if(addChildrenRecursively) {
				AddChildren(rootNode, true);
			}

			rootNode.Hierarchy = hierarchyDefinition;
			return HierarchyNodeView.CreateFrom(rootNode);
		}


		var children = new List<EntityHierarchyNode>();
		foreach(var entity in entities) {
			var node = new EntityHierarchyNode(entity);
			if(addChildrenRecursively) {
				AddChildren(node, true);
			}
			node.Hierarchy = hierarchyDefinition;
			children.Add(node);
		}
		return HierarchyNodeView.CreateFrom(new VirtualRootHierarchyNode(LocalizableString.FromString("Default"), children));
	}
}
