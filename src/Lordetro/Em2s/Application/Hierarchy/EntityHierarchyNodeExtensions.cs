using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.TimeSeries;

namespace Lordetro.Em2s.Application.Hierarchy;

public static class EntityHierarchyNodeExtensions
{
    extension(HierarchyNode node)
    {
        /// <summary>
        /// The nearest node above that is not the node of a time series: for a series, the entity
        /// holding it, even when it sits under another series as a threshold or target.
        /// </summary>
        public HierarchyNode? RelevantParent
        {
            get
            {
                var parent = node.Parent;

                while (parent is EntityHierarchyNode { Entity: TimeSeriesBase })
                {
                    parent = parent.Parent;
                }

                return parent;
            }
        }
    }

    /// <summary>
    /// The views below the node, depth first, whose node is the node of an entity of type
    /// <typeparamref name="T"/>; <see cref="HierarchyLevel.Entity"/> is the only level.
    /// </summary>
    public static IEnumerable<HierarchyNodeView> SelectEntityNodes<T>(this HierarchyNodeView node, HierarchyLevel level)
        where T : EntityBase
    {
        ValidationHelper.IsNotNull(node, nameof(node));

        foreach (var child in node.Children)
        {
            if (child.Node is EntityHierarchyNode { Entity: T })
            {
                yield return child;
            }

            foreach (var descendant in child.SelectEntityNodes<T>(level))
            {
                yield return descendant;
            }
        }
    }
}
