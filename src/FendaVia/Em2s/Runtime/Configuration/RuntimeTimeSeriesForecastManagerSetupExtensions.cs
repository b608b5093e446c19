using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries.ForecastData;

namespace FendaVia.Em2s.Runtime.Configuration;

/// <summary>
/// Extension methods to setup the runtime time series manager
/// </summary>
public static class RuntimeTimeSeriesForecastManagerSetupExtensions
{
    /// <summary>
    /// Use the specified <see cref="ITimeSeriesForecastDataManager"/>
    /// </summary>
    /// <param name="context">The <see cref="Em2sRuntimeOptions"/></param>
    /// <returns>The <see cref="ITimeSeriesForecastDataManagerBuilder"/> required to create a new time series manager</returns>
    /// <exception cref="ArgumentNullException">context is null</exception>
    /// <exception cref="ArgumentException">The builder type does not derive from <see cref="ITimeSeriesForecastDataManager"/></exception>
    public static ITimeSeriesForecastDataManagerBuilder UseTimeSeriesForecastManager<T>(this Em2sRuntimeOptions context) where T : class, ITimeSeriesForecastDataManager
    {
        ValidationHelper.IsNotNull(context, nameof(context));

        // Registration is deferred to post-configure, but the builder is handed back at once on
        // the same service collection.
        context.PostConfigureServices(static services => UseTimeSeriesForecastManager<T>(services));

        return new RuntimeTimeSeriesForecastDataManagerBuilder(context.Services);
    }

    internal static ITimeSeriesForecastDataManagerBuilder UseTimeSeriesForecastManager<T>(this IServiceCollection services) where T : class, ITimeSeriesForecastDataManager
    {
        ValidationHelper.IsNotNull(services, nameof(services));

        // AddSingleton adds another registration instead of replacing one; resolving a single
        // instance returns the last one added.
        services.AddSingleton<ITimeSeriesForecastDataManager, T>();

        return new RuntimeTimeSeriesForecastDataManagerBuilder(services);
    }

    private sealed class RuntimeTimeSeriesForecastDataManagerBuilder : ITimeSeriesForecastDataManagerBuilder
    {
        private readonly IServiceCollection services;
        public RuntimeTimeSeriesForecastDataManagerBuilder(IServiceCollection services)
        {
            ValidationHelper.IsNotNull(services, nameof(services));

            this.services = services;
        }
        public void RegisterEntityStoreService(Type contractType, Type implementationType)
        {
            services.AddSingleton(contractType, implementationType);
        }
        public void RegisterEntityStoreService(Type contractType, object instance)
        {
            // The factory hands back the same supplied instance; registering it through a factory
            // means the container does not dispose it.
            services.AddSingleton(contractType, _ => instance);
        }
    }
}
