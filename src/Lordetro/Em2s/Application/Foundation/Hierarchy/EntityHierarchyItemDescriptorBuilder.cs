namespace Lordetro.Em2s.Application.Foundation.Hierarchy;

using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Extensions;
using FendaVia.Em2s.Hierarchies;
using Lordetro.Em2s.Application.Hierarchy;

/// <summary>
/// Builds the descriptor forest for every stored entity, starting from the registered root entity
/// types.
/// </summary>
internal class EntityHierarchyItemDescriptorBuilder
{
    private readonly IEnumerable<HierarchyRootEntityRegistration> hierarchyRootEntityRegistrations;
    private readonly IEntityStore entityStore;
    private readonly DataContractMembersCacheService dataContractMembersCacheService;

    public EntityHierarchyItemDescriptorBuilder(
        IEntityStore entityStore,
        IEnumerable<HierarchyRootEntityRegistration> hierarchyRootEntityRegistrations,
        DataContractMembersCacheService dataContractMembersCacheService)
    {
        this.entityStore = entityStore;
        this.hierarchyRootEntityRegistrations = hierarchyRootEntityRegistrations;
        this.dataContractMembersCacheService = dataContractMembersCacheService;
    }

    public IReadOnlyCollection<EntityHierarchyItemDescriptor> BuildFullEntityDescriptors(bool bypassEntityMembersDiscovery)
    {
        var results = new List<EntityHierarchyItemDescriptor>();

        var hierarchyByParentField = BuildHierarchyByParentField();

        void RecursivelyAppendChild(EntityHierarchyItemDescriptor entityDescriptor)
        {
            // Append scalar values.
            entityDescriptor.PopulateAttachedScalarTimeSeries(entityStore);

            if (!hierarchyByParentField.TryGetValue(entityDescriptor.Entity.Id, out var children))
            {
                return;
            }

            // Append nested entities.
            entityDescriptor.PopulateChildren(children);

            foreach (var entityHierarchyItemDescriptor in entityDescriptor.NestedEntitiesDescriptor.OfType<EntityHierarchyItemDescriptor>())
            {
                RecursivelyAppendChild(entityHierarchyItemDescriptor);
            }
        }

        // Root entities are grouped under the Guid.Empty key.
        IReadOnlyList<EntityBase> rootChildren = hierarchyByParentField.GetValueOrDefault(Guid.Empty);

        foreach (var entity in rootChildren ?? Array.Empty<EntityBase>())
        {
            var entityDescriptor = new EntityHierarchyItemDescriptor(
                entity,
                dataContractMembersCacheService,
                bypassEntityMembersDiscovery);

            RecursivelyAppendChild(entityDescriptor);

            results.Add(entityDescriptor);
        }

        return results;
    }

    private Dictionary<Guid, List<EntityBase>> BuildHierarchyByParentField()
    {
        /*
         * The main purpose of this method is to minimize the GetEntity
         * querying by parent field.
         * Instead of this, we cache all the entity items and use the dictionary to
         * have access to them quickly.
         */

        var entityByParentId = new Dictionary<Guid, List<EntityBase>>();

        foreach (var entity in entityStore.Get<EntityBase>(autoInclude: true))
        {
            var parentId = entity.Parent?.Id ?? Guid.Empty;
            // We need to check the root entities registered in the HierarchyRootEntityRegistration.
            // Because the Folders (Groups of entities) also doesn't have a reference to parent
            // and can be mistaken as root entities.
            var isRootEntity = hierarchyRootEntityRegistrations.Any(r => r.Match(entity.GetType()));

            // Parentless entities are kept only when they match a root registration. Other
            // parentless entities never appear in the tree.
            if (parentId != Guid.Empty || isRootEntity)
            {
                if (!entityByParentId.TryGetValue(parentId, out var entities))
                {
                    entities = new List<EntityBase>();
                    entityByParentId.Add(parentId, entities);
                }

                entities.Add(entity);
            }
        }

        return entityByParentId;
    }
}
