/*
 * Builds the template metadata for each entity type by merging all metadata registered for that
 * type, its base classes and its interfaces. It also adds metadata for the attached property types
 * that the entity extension service reports. Raw registrations are grouped once in the
 * constructor, while merged results are computed on first request and cached in a concurrent
 * dictionary. Properties are keyed by name, so later ones override earlier ones: base types come
 * first, derived types after, and attached properties last.
 */
using System.Collections.Concurrent;
using FendaVia.Em2s;

namespace Lordetro.Em2s.Application.Entities.Templating
{
    internal class EntityTemplateMetadataProvider : IEntityTemplateMetadataProvider
    {
        private readonly IEntityExtensionService entityExtensionService;
        /// <summary>
        /// Several registrations for one type are kept together and all applied, in registration
        /// order.
        /// </summary>
        private readonly IReadOnlyDictionary<Type, IList<EntityTemplateMetadata>> rawMetadataByType;
        /// <summary>
        /// Only the last registration for each output type is kept.
        /// </summary>
        private readonly IReadOnlyDictionary<Type, EntityTemplateAttachedPropertyMetadata> rawAttachedPropertiesMetadataByType;
        private readonly ConcurrentDictionary<Type, EntityTemplateMetadata> mergedMetadataByType;

        public EntityTemplateMetadataProvider(IEnumerable<EntityTemplateMetadata> entitiesMetadata,
                                              IEnumerable<EntityTemplateAttachedPropertyMetadata> attachedPropertiesMetadata,
                                              IEntityExtensionService entityExtensionService)
        {
            this.entityExtensionService = entityExtensionService;

            rawMetadataByType = entitiesMetadata.GroupBy(m => m.Type)
                                                .ToDictionary(group => group.Key, group => (IList<EntityTemplateMetadata>)group);

            rawAttachedPropertiesMetadataByType = attachedPropertiesMetadata.GroupBy(m => m.OutputType)
                                                                            .ToDictionary(group => group.Key, group => group.Last());

            mergedMetadataByType = new ConcurrentDictionary<Type, EntityTemplateMetadata>();
        }

        public EntityTemplateMetadata GetEntityMetadata(Type entityType)
        {
            // GetOrAdd caches one result per type for the provider's lifetime. Under concurrent
            // first calls the merge may run more than once, but only one result is stored.
            return mergedMetadataByType.GetOrAdd(entityType, type => MergeTemplateMetadata(type));
        }

        private EntityTemplateMetadata MergeTemplateMetadata(Type entityType)
        {
            var propertiesByName = new Dictionary<string, EntityTemplatePropertyMetadata>();
            foreach (var type in GetOrderedTypes(entityType))
            {
                // The indexer cannot miss here, because GetOrderedTypes only yields keys of
                // rawMetadataByType.
                foreach (var metadata in rawMetadataByType[type])
                {
                    foreach (var propertyMetadata in metadata.Properties)
                    {
                        propertiesByName[propertyMetadata.PropertyName] = propertyMetadata;
                    }
                }
            }

            foreach (var propertyMetadata in GetAttachedProperties(entityType))
            {
                propertiesByName[propertyMetadata.PropertyName] = propertyMetadata;
            }

            return new EntityTemplateMetadata(entityType, propertiesByName.Values);
        }

        private IEnumerable<EntityTemplatePropertyMetadata> GetAttachedProperties(Type entityType)
        {
            // Types that do not derive from EntityBase get no attached properties.
            if (!typeof(EntityBase).IsAssignableFrom(entityType))
            {
                yield break;
            }

            var attachedPropertiesTypes = entityExtensionService.GetAttachedPropertiesTypes(entityType);
            foreach (var type in attachedPropertiesTypes)
            {
                // Attached property types that have no registered metadata are skipped.
                if (!rawAttachedPropertiesMetadataByType.TryGetValue(type, out var metadata))
                {
                    continue;
                }

                yield return metadata;
            }
        }

        private IEnumerable<Type> GetOrderedTypes(Type entityType)
        {
            var orderedTypes = new HashSet<Type>();
            var interfaces = new HashSet<Type>();
            foreach (var kvp in rawMetadataByType)
            {
                var type = kvp.Key;
                if (entityType.IsAssignableTo(type))
                {
                    if (type.IsInterface)
                    {
                        interfaces.Add(kvp.Key);
                    }
                    else
                    {
                        orderedTypes.Add(kvp.Key);
                    }
                }
            }

            var mergedOrderedTypes = new List<Type>();
            // Walking up the base chain from the entity type, each interface is added at the first
            // ancestor that does not implement it. For C : B : A where only B implements I, the
            // list is C, B, I, A, and after reversing it is A, I, B, C. So I's properties override
            // A's and are overridden by B's and C's.
            for (var type = entityType; type is not null; type = type.BaseType)
            {
                foreach (var @interface in interfaces)
                {
                    if (!type.IsAssignableTo(@interface) && !mergedOrderedTypes.Contains(@interface))
                    {
                        mergedOrderedTypes.Add(@interface);
                    }
                }

                if (orderedTypes.Contains(type))
                {
                    mergedOrderedTypes.Add(type);
                }
            }

            mergedOrderedTypes.Reverse();

            return mergedOrderedTypes;
        }
    }
}
