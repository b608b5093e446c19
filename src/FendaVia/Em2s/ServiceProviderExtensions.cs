/*
 * Gives typed and throwing forms of IEm2sServiceProvider.TryGetService: GetService turns a missing
 * service into InvalidOperationException, while TryGetService only casts and may return null.
 */
namespace FendaVia.Em2s;

public static class ServiceProviderExtensions
{
    public static T GetService<T>(this IEm2sServiceProvider serviceProvider)
    {
        // The cast throws InvalidCastException if the instance found is not a T.
        return (T)serviceProvider.GetService(typeof(T));
    }

    public static object GetService(this IEm2sServiceProvider serviceProvider, Type serviceType)
    {
        ValidationHelper.IsNotNull(serviceProvider, nameof(serviceProvider));

        return serviceProvider.TryGetService(serviceType)
            ?? throw new InvalidOperationException($"No service for type '{serviceType}' has been registered.");
    }

    public static T? TryGetService<T>(this IEm2sServiceProvider serviceProvider)
    {
        return (T?)serviceProvider.TryGetService(typeof(T));
    }
}
