namespace Lordetro.Em2s.Application.Hierarchy;

/// <summary>
/// Entities of the type without a parent are roots of the workspace and navigation hierarchies.
/// </summary>
public class HierarchyRootEntityRegistration(Type entityType) : HierarchyEntityRegistrationBase(entityType);
