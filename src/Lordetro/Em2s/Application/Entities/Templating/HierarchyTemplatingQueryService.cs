/*
 * Answers templating queries over an entity hierarchy. It finds a scalar data source among an
 * entity node's children, and lists children or descendants that are entities of a named type,
 * optionally filtered by an entity tag. Data sources are looked up first by the property path of
 * workspace child nodes, then by tags on child nodes. Child and descendant lists run every node
 * through the same type and tag filter and are then sorted by name. All work is synchronous, and
 * results are wrapped in completed tasks.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.Application.Hierarchy;
using Lordetro.Em2s.Application.TimeSeries;

namespace Lordetro.Em2s.Application.Entities.Templating
{
    public class HierarchyTemplatingQueryService : IHierarchyTemplatingQueryService
    {
        public Task<ScalarDataSource?> GetScalarDataSourceAsync(EntityHierarchyNode entityNode, string identifier)
        {
            ValidationHelper.IsNotNull(entityNode);
            ValidationHelper.IsNotNullOrWhiteSpace(identifier);

            var dataSourceHierarchyNode = GetDataSourceHierarchyNode(entityNode, identifier);

            // A node that is not a scalar data source, or no node at all, yields null.
            if (dataSourceHierarchyNode?.DataSource is ScalarDataSource scalarDataSource)
            {
                return Task.FromResult<ScalarDataSource?>(scalarDataSource);
            }

            return Task.FromResult<ScalarDataSource?>(null);
        }

        public Task<IReadOnlyCollection<EntityHierarchyNode>> GetChildrenAsync(EntityHierarchyNode entityNode, string entityTypeName, string? discriminator = null)
        {
            // A null, empty or whitespace discriminator gives no tag filter.
            var tagDiscriminator = TagDiscriminator.Create(discriminator);

            // Only direct children are considered. The ordinal sort below puts "Zeta" before
            // "alpha".
            var result = new List<EntityHierarchyNode>();
            foreach (var node in entityNode.Children)
            {
                if (IsValidNode(node, entityTypeName, tagDiscriminator, out var validNode))
                {
                    result.Add(validNode);
                }
            }

            // Sort results alphabetically ...
            result.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));

            return Task.FromResult<IReadOnlyCollection<EntityHierarchyNode>>(result);
        }

        public Task<IReadOnlyCollection<EntityHierarchyNode>> GetDescendantsAsync(EntityHierarchyNode entityNode, string entityTypeName, string? discriminator = null)
        {
            var tagDiscriminator = TagDiscriminator.Create(discriminator);

            var result = new List<EntityHierarchyNode>();
            // Descendants at every depth are included, but not entityNode itself. The ordinal sort
            // then mixes the depths together by name.
            foreach (var node in GetDescendants(entityNode))
            {
                if (IsValidNode(node, entityTypeName, tagDiscriminator, out var validNode))
                {
                    result.Add(validNode);
                }
            }

            // Sort results alphabetically ...
            result.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));

            return Task.FromResult<IReadOnlyCollection<EntityHierarchyNode>>(result);
        }

        /// <summary>
        /// Tag holds the tag without its leading "!", and IncludeMode is false for an exclusion.
        /// </summary>
        private record TagDiscriminator(string Tag, bool IncludeMode)
        {
            public static TagDiscriminator? Create(string? discriminator)
            {
                if (string.IsNullOrWhiteSpace(discriminator))
                {
                    return null;
                }

                // Trimming happens first, so " !hot " excludes the tag "hot", while "hot" keeps
                // only nodes tagged "hot".
                var trimmed = discriminator.Trim();
                if (!trimmed.StartsWith('!'))
                {
                    return new TagDiscriminator(trimmed, true);
                }

                return new TagDiscriminator(trimmed.Substring(1), false);
            }
        }

        private IDataSourceHierarchyNode? GetDataSourceHierarchyNode(EntityHierarchyNode entityNode, string identifier)
        {
            // A workspace node matched by property path takes priority over any tagged node.
            var nodeByEntityProperty = GetEntityHierarchyNodeByTimeSeriesPropertyName(entityNode, identifier);
            if (nodeByEntityProperty is not null)
            {
                return nodeByEntityProperty;
            }

            return GetTaggedTimeSeriesNode(entityNode, identifier) as IDataSourceHierarchyNode;
        }

        private WorkspaceEntityHierarchyNode? GetEntityHierarchyNodeByTimeSeriesPropertyName(EntityHierarchyNode entityNode, string identifier)
        {
            foreach (var child in entityNode.Children)
            {
                if (child is not WorkspaceEntityHierarchyNode workspaceEntityHierarchyNode)
                {
                    continue;
                }

                // The match ignores case and allows a "TimeSeries" suffix: identifier "Power"
                // matches the paths "power" and "PowerTimeSeries". Only direct children are
                // searched, and the first match is returned.
                if (string.Equals(workspaceEntityHierarchyNode.EntityPropertyPath, identifier, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(workspaceEntityHierarchyNode.EntityPropertyPath, identifier + "TimeSeries", StringComparison.OrdinalIgnoreCase))
                {
                    return workspaceEntityHierarchyNode;
                }
                    
            }
            return null;
        }

        private HierarchyNode? GetTaggedTimeSeriesNode(EntityHierarchyNode entityNode, string identifierTag)
        {
            // Children are checked in order, and the first one passing either test is returned.
            foreach (var child in entityNode.Children)
            {
                // Si c'est une time series ...
                if (child is EntityHierarchyNode entityHierarchyNode && entityHierarchyNode.Entity is ScalarTimeSeries timeSeries
                    && timeSeries.HasTimeSeriesTag(identifierTag))
                {
                    return child;
                }

                // ... ou que l'entité est taguée ...
                if (child.GetIdentifierTags().Contains(identifierTag))
                {
                    return child;
                }
            }

            return null;
        }


        /// <summary>
        /// Breadth-first walk that yields every node below rootNode, level by level, but never
        /// rootNode itself. Nodes without children are yielded but not queued, and the walk runs
        /// lazily as the caller enumerates.
        /// </summary>
        private IEnumerable<HierarchyNode> GetDescendants(HierarchyNode rootNode)
        {
            var nodes = new Queue<HierarchyNode>();
            nodes.Enqueue(rootNode);

            while (nodes.Count != 0)
            {
                var node = nodes.Dequeue();

                foreach (var childNode in node.Children)
                {
                    yield return childNode;

                    if (childNode.HasChildren)
                    {
                        nodes.Enqueue(childNode);
                    }
                }
            }
        }

        private bool IsValidNode(HierarchyNode node, string entityTypeName, TagDiscriminator? discriminator, out EntityHierarchyNode entityHierarchyNode)
        {
            // A node that holds no entity is rejected, and its out value is null.
            if (node is not EntityHierarchyNode entityNode)
            {
                entityHierarchyNode = null!;
                return false;
            }

            entityHierarchyNode = entityNode;

            // Check if entity if of type specified.
            var entity = entityHierarchyNode.Entity;
            if (!InheritsFromType(entity, entityTypeName))
            {
                return false;
            }

            // Check if entity match include/exclude filter from discriminator
            if (discriminator is not null)
            {
                // Include mode keeps only entities with the tag, and exclude mode keeps only those
                // without it; for example, "!hot" drops entities tagged "hot".
                var hasTag = entity.HasEntityTag(discriminator.Tag);

                return (!discriminator.IncludeMode && !hasTag)
                       || (discriminator.IncludeMode && hasTag);
            }

            return true;
        }

        /// <summary>
        /// Compares simple type names, ignoring case and namespace, from the entity's runtime type
        /// up to but excluding EntityBase. So "EntityBase" itself never matches, and a null entity
        /// returns false. For Pump : Machine : EntityBase, both "pump" and "Machine" match.
        /// </summary>
        private bool InheritsFromType(EntityBase entity, string baseType)
        {
            for (var type = entity?.GetType(); type != null && type != typeof(EntityBase); type = type.BaseType)
            {
                if (type.Name.Equals(baseType, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
