namespace FendaVia.Em2s;

/// <summary>
/// An object of the configuration known by its identifier.
/// </summary>
public interface IObjectBase
{
    Guid Id { get; }
}
