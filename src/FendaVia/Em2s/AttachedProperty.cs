namespace FendaVia.Em2s;

/// <summary>
/// Base of the property types that modules attach to entity types they do not define.
/// </summary>
public abstract class AttachedProperty
{
    /// <summary>
    /// The entity the property is attached to.
    /// </summary>
    public EntityReference<EntityBase>? ParentReference { get; set; }
}
