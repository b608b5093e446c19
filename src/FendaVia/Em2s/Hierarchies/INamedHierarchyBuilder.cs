namespace FendaVia.Em2s.Hierarchies;

/// <summary>
/// A builder that gives the name of the hierarchy it builds.
/// </summary>
public interface INamedHierarchyBuilder : IHierarchyBuilder
{
    string Name { get; }
}
