/*
 * Builds the navigation hierarchy in one pass over the entity store. It keeps entities whose type
 * matches a navigation or root registration, groups them by parent id, and starts the tree from
 * those without a parent. A single parent-less entity becomes the returned root, while zero or
 * several are placed under a default virtual root. Children are attached from the parent map, with
 * no further queries.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Extensions;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.Runtime.Configuration;
using Lordetro.Em2s.Application.Hierarchy;
using Lordetro.Em2s.Hierarchy;

namespace Lordetro.Em2s.Application.Foundation.Hierarchy;

internal class NavigationHierarchyBuilder : INamedHierarchyBuilder {
	private readonly IEntityStore entityStore;
	private readonly Em2sRuntimeConfiguration runtimeConfiguration;
	private readonly IServiceProvider serviceProvider;

	public NavigationHierarchyBuilder(
		IEntityStore entityStore,
		IOptions<Em2sRuntimeConfiguration> runtimeConfiguration,
		IServiceProvider serviceProvider) 
	{
		this.entityStore = entityStore;
		this.runtimeConfiguration = runtimeConfiguration.Value;
		this.serviceProvider = serviceProvider;
	}

	public virtual string Name => DefaultHierarchyDefinitions.NavigationHierarchy;

	public virtual HierarchyNode Build(IHierarchyBuilderContext context) {
		var rootEntitiesTypes = GetNavigationEntitiesRegistrations();
		// Only entities whose runtime type matches one of the registrations are kept, and
		// ToDictionary throws if two of them share an Id.
		var entitiesHierarchy = entityStore.Get<EntityBase>(true)
			.Where(p => rootEntitiesTypes.Any(r => r.Match(p.GetType())))
			.OrderBy(p => p.Name).ToDictionary(en => en.Id);

		var hierarchyByParentField = entitiesHierarchy.Values
			.Where(e => e.Parent != null)
			.Select(entity => new {
				entity, ParentId = entity.Parent!.Id
			})
			.GroupBy(grp => grp.ParentId, grp => grp.entity)
			.ToDictionary(grp => grp.Key, grp => grp.ToArray());


		// Roots are the kept entities with no Parent. An entity whose parent was filtered out is
		// still grouped under that parent's id but does not become a root.
		var rootEntities = entitiesHierarchy.Values.Where(e => (e.Parent == null))
			.ToList();
		return BuildNavigationHierarchy(rootEntities, hierarchyByParentField);
	}

	private HierarchyNode BuildNavigationHierarchy(
		List<EntityBase> rootEntities,
		Dictionary<Guid, EntityBase[]> hierarchyByParentField) 
	{
		// Example: roots A and B give a default root with A and B as children. No roots give that
		// default root with no children. Only A gives A's node itself.
		if(rootEntities.Count == 0 || rootEntities.Count > 1) {
			var virtualRootHierarchyNode = Array.Empty<HierarchyNode>()
				.CreateDefaultRootNode();

			//Create the navigation hierarchy, taking all given roots and attach them as direct children
			//of a virtual root that is returned to Gui
			if(rootEntities.Count > 1) {
				foreach(EntityBase rootEntity in rootEntities) {
					EntityHierarchyNode rootNode = CreateNode(rootEntity);
					virtualRootHierarchyNode.AppendChild(rootNode);
				}
			}

			return virtualRootHierarchyNode;
		}

		return CreateNode(rootEntities.Single());

		EntityHierarchyNode CreateNode(EntityBase rootEntity) => new EntityHierarchyNode(rootEntity)
			.AddChildrenFromParentField(hierarchyByParentField);
	}

	private HierarchyEntityRegistrationBase[] GetNavigationEntitiesRegistrations() {
		//Get navigation and root configured types from DI
		var navigationEntitiesTypes = serviceProvider.GetServices<HierarchyNavigationEntityRegistration>();
		var rootEntitiesTypes = serviceProvider.GetServices<HierarchyRootEntityRegistration>();
		var registrations = new List<HierarchyEntityRegistrationBase>();
		registrations.AddRange(navigationEntitiesTypes);
		registrations.AddRange(rootEntitiesTypes);
		return registrations.ToArray();
	}
}
