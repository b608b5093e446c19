namespace FendaVia.Em2s.Hierarchies;

/// <summary>
/// Builds the whole tree of a hierarchy from the entities of the current version.
/// </summary>
public interface IHierarchyBuilder
{
    HierarchyNode Build(IHierarchyBuilderContext context);
}
