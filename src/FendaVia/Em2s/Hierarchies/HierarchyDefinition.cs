namespace FendaVia.Em2s.Hierarchies;

/// <summary>
/// A hierarchy known by its name, with the view its builder asks it to be seen through when no
/// other view is chosen.
/// </summary>
public class HierarchyDefinition
{
    public HierarchyDefinition(string name, Type? embeddedHierarchyViewType = null)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));

        Name = name;
        EmbeddedHierarchyViewType = embeddedHierarchyViewType;
    }

    public string Name { get; }

    public Type? EmbeddedHierarchyViewType { get; }
}
