namespace FendaVia.Em2s.Hierarchies;

/// <summary>
/// Given to a builder each time a tree is built.
/// </summary>
public interface IHierarchyBuilderContext
{
}
