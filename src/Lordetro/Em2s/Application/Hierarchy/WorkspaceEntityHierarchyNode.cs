using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;
using Lordetro.Em2s.Application.TimeSeries;

namespace Lordetro.Em2s.Application.Hierarchy;

/// <summary>
/// A node of the workspace hierarchy: an entity, or a time series with the data source its values
/// are read through and the property of the entity it was reached by.
/// </summary>
public class WorkspaceEntityHierarchyNode : EntityHierarchyNode, IDataSourceHierarchyNode
{
    public WorkspaceEntityHierarchyNode(EntityBase entity, DataSource? dataSource, LocalizableString? name = null)
        : this(entity, null, dataSource, name)
    {
    }

    public WorkspaceEntityHierarchyNode(EntityBase entity, IReadOnlyList<HierarchyNode>? children, DataSource? dataSource, LocalizableString? name, Guid? id = null)
        : base(entity, name, id)
    {
        DataSource = dataSource;

        foreach (var child in children ?? [])
        {
            AppendChild(child);
        }
    }

    public DataSource? DataSource { get; internal set; }

    public LocalizableString? EntityPropertyDisplayName { get; set; }

    /// <summary>
    /// The path of the property of the entity above that holds the series, for example
    /// "Settings.Flow" or "Readings[2]".
    /// </summary>
    public string? EntityPropertyPath { get; set; }
}
