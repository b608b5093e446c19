/*
 * Lets callers swap in their own ITimeSeriesManager. The public overload queues the singleton
 * registration as a post-configure action but returns a builder at once. Services added through
 * the builder go into the collection right away, while the manager registration waits for that
 * action to run.
 */
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Runtime.Configuration;

/// <summary>
/// Provides extension methods to configure the time series manager.
/// </summary>
public static class RuntimeTimeSeriesManagerSetupExtensions
{
    /// <summary>
    /// Replaces the default <see cref="ITimeSeriesManager"/> by the specified implementation.
    /// </summary>
    public static ITimeSeriesManagerBuilder UseTimeSeriesManager<T>(this Em2sRuntimeOptions context)
        where T : class, ITimeSeriesManager
    {
        ValidationHelper.IsNotNull(context);

        context.PostConfigureServices(services => UseTimeSeriesManager<T>(services));

        return new RuntimeTimeSeriesManagerBuilder(context.Services);
    }

    internal static ITimeSeriesManagerBuilder UseTimeSeriesManager<T>(this IServiceCollection services)
        where T : class, ITimeSeriesManager
    {
        ValidationHelper.IsNotNull(services);

        // AddSingleton appends a descriptor, and resolving a single ITimeSeriesManager yields the
        // last one registered.
        services.AddSingleton<ITimeSeriesManager, T>();

        return new RuntimeTimeSeriesManagerBuilder(services);
    }

    private sealed class RuntimeTimeSeriesManagerBuilder : ITimeSeriesManagerBuilder, IEntityStoreServiceRegistration
    {
        private readonly IServiceCollection services;

        public RuntimeTimeSeriesManagerBuilder(IServiceCollection services)
        {
            ValidationHelper.IsNotNull(services);

            this.services = services;
        }

        public void RegisterEntityStoreService(Type contractType, Type implementationType) { services.AddSingleton(contractType, implementationType); }

        /// <summary>
        /// Wrapping the instance in a factory makes the container own it. A disposable instance is
        /// then disposed with the provider, unlike a plain instance registration.
        /// </summary>
        public void RegisterEntityStoreService(Type contractType, object instance) { services.AddSingleton(contractType, _ => instance); }
    }
}
