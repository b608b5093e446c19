using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;

namespace Lordetro.Em2s.Application.Hierarchy;

public static class DataSourceHierarchyNodeExtensions
{
    /// <summary>
    /// The node's data source is then addressed by the node's identifier rather than by its
    /// series, which may appear under several nodes.
    /// </summary>
    public static void SetIdentifierInDataSource(this HierarchyNode node)
    {
        ValidationHelper.IsNotNull(node, nameof(node));

        if (node is IDataSourceHierarchyNode { DataSource: { } dataSource })
        {
            dataSource.Identifier = node.Id;
        }
    }
}
