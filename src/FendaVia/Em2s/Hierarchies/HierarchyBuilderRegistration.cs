namespace FendaVia.Em2s.Hierarchies;

/// <summary>
/// A builder type registered in the services; the hierarchy service creates it each time it builds
/// a tree, so the builder reads the entity store of the version being built.
/// </summary>
internal sealed record HierarchyBuilderRegistration(Type BuilderType);
