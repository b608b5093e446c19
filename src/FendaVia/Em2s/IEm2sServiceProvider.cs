namespace FendaVia.Em2s;

/// <summary>
/// A provider that answers null for a service it does not know, instead of throwing.
/// </summary>
public interface IEm2sServiceProvider
{
    object? TryGetService(Type serviceType);
}
