using FendaVia.Em2s;

namespace Lordetro.Em2s.Application.Hierarchy;

/// <summary>
/// An entity type, and the types deriving from it, given a place in the hierarchies; registered as
/// a service.
/// </summary>
public abstract class HierarchyEntityRegistrationBase
{
    protected HierarchyEntityRegistrationBase(Type entityType)
    {
        ValidationHelper.IsNotNull(entityType, nameof(entityType));

        EntityType = entityType;
    }

    public Type EntityType { get; }

    public bool Match(Type type)
    {
        return EntityType.IsAssignableFrom(type);
    }
}
