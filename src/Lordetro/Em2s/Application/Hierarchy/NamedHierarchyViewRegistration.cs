namespace Lordetro.Em2s.Application.Hierarchy;

/// <summary>
/// A view type registered as a service, chosen by its name.
/// </summary>
public sealed record NamedHierarchyViewRegistration(string Name, Type HierarchyViewType);
