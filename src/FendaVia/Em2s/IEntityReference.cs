namespace FendaVia.Em2s;

/// <summary>
/// A property value pointing at another entity, or holding it embedded.
/// </summary>
public interface IEntityReference
{
    bool IsEmbedded { get; }

    Guid? Id { get; }

    /// <summary>
    /// The entity pointed at or held; null while a reference is not resolved yet.
    /// </summary>
    object? Instance { get; }
}
