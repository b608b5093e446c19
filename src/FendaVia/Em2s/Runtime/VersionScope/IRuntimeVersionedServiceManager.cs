namespace FendaVia.Em2s.Runtime.VersionScope;

/// <summary>
/// Keeps one instance of each versioned service per configuration version.
/// </summary>
public interface IRuntimeVersionedServiceManager
{
    object GetOrAddService(Type serviceType, int version, object instance);

    object? GetService(Type serviceType, int version);

    void LoadServices(IEm2sServiceProvider serviceProvider);

    void DisposeServices(int version);
}
