namespace FendaVia.Em2s.Runtime;

/// <summary>
/// Registered as a singleton built from the provider given to its factory, which for a singleton
/// is the root container.
/// </summary>
internal sealed class RootServiceProvider(IServiceProvider rootServiceProvider) : IRootServiceProvider
{
    public object? GetService(Type serviceType)
    {
        return rootServiceProvider.GetService(serviceType);
    }
}
