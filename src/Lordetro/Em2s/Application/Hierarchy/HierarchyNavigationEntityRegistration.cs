namespace Lordetro.Em2s.Application.Hierarchy;

/// <summary>
/// Entities of the type are shown in the navigation hierarchy, under their parent.
/// </summary>
public class HierarchyNavigationEntityRegistration(Type entityType) : HierarchyEntityRegistrationBase(entityType);
