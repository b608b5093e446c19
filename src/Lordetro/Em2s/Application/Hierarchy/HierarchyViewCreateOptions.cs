using FendaVia.Em2s.Hierarchies;

namespace Lordetro.Em2s.Application.Hierarchy;

public class HierarchyViewCreateOptions
{
    /// <summary>
    /// The name a view is registered under; none chooses the definition's view.
    /// </summary>
    public string? Name { get; set; }

    public HierarchyDefinition? HierarchyDefinition { get; set; }
}
