using FendaVia.Em2s.Runtime.VersionScope;
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s.Runtime;

public static class VersionedServiceCollectionExtensions
{
    /// <summary>
    /// Registers a service that has one instance per configuration version: resolving it gives
    /// the instance of the current version, created on first request.
    /// </summary>
    public static IServiceCollection AddVersioned<TService, TImplementation>(this IServiceCollection services)
        where TImplementation : TService
    {
        services.AddSingleton(new VersionedServiceRegistration(typeof(TService)));
        services.AddTransient(typeof(TService), provider =>
        {
            var version = provider.GetRequiredService<IRuntimeCurrentVersionManager>().GetCurrentVersion()
                ?? throw new TransientServiceInjectionException($"The versioned service {typeof(TService)} cannot be created: no version is current.");
            var manager = provider.GetRequiredService<IRuntimeVersionedServiceManager>();

            return manager.GetService(typeof(TService), version)
                ?? manager.GetOrAddService(typeof(TService), version, ActivatorUtilities.CreateInstance(provider, typeof(TImplementation)));
        });

        return services;
    }
}
