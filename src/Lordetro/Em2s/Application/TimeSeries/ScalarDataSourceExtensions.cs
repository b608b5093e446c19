/*
 * Walks a hierarchy subtree with an explicit stack. When a factory delegate is registered in DI,
 * it swaps each scalar time-series data source for the one the factory builds and gives it the
 * original source's identifier. Nodes are changed in place and the same root is returned.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.Application.Hierarchy;
using Microsoft.Extensions.DependencyInjection;

namespace Lordetro.Em2s.Application.TimeSeries;

public static class ScalarDataSourceExtensions
{
    /// <summary>
    /// When a <c>Func&lt;ScalarTimeSeries, ScalarDataSource&gt;</c> is registered, replaces the data
    /// source of each series node of the subtree with the one it gives, under the same identifier.
    /// </summary>
    public static HierarchyNode CustomizeScalarDataSources(this HierarchyNode node, IServiceProvider serviceProvider)
    {
        ValidationHelper.IsNotNull(node, nameof(node));
        ValidationHelper.IsNotNull(serviceProvider, nameof(serviceProvider));

        var provider = serviceProvider.GetService<Func<ScalarTimeSeries, ScalarDataSource>>();

        if (provider is null)
        {
            // Without a registered factory the tree is left untouched.
            return node;
        }

        var pending = new Stack<HierarchyNode>([node]);

        while (pending.Count > 0)
        {
            var current = pending.Pop();

            if (current is WorkspaceEntityHierarchyNode { DataSource: ScalarTimeSeriesDataSource source } seriesNode)
            {
                var customized = provider(source.TimeSeries);
                // This copies the source's identifier, which can differ from the series id when
                // the node set its own.
                customized.Identifier = source.Identifier;
                seriesNode.DataSource = customized;
            }

            // Children of a replaced node are still pushed, so nested series nodes are customized
            // too.
            foreach (var child in current.Children)
            {
                pending.Push(child);
            }
        }

        return node;
    }
}
