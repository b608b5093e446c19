using Lordetro.Em2s.Application.TimeSeries;

namespace Lordetro.Em2s.Application.Hierarchy;

/// <summary>
/// A node whose values can be read through a data source.
/// </summary>
public interface IDataSourceHierarchyNode
{
    DataSource? DataSource { get; }
}
