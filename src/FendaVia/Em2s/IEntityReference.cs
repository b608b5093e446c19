namespace FendaVia.Em2s;

/// <summary>
/// A property value pointing at another entity, or holding it embedded.
/// </summary>
public interface IEntityReference
{
    bool IsEmbedded { get; }

    Guid? Id { get; }
}
