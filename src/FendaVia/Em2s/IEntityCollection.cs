using System.Collections;

namespace FendaVia.Em2s;

/// <summary>
/// A property value holding several references to entities.
/// </summary>
public interface IEntityCollection
{
    /// <summary>
    /// The references, as <see cref="IEntityReference"/> items.
    /// </summary>
    IEnumerable EntityReferenceCollection { get; }
}
