using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Em2s.Traces;
using Lordetro.Em2s.Application.Observability;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace FendaVia.Em2s.Runtime.Database;

internal static class TimeSeriesStoreServiceCollectionExtensions
{
    /// <summary>
    /// Registers the PostgreSQL stores behind the time-series managers, the data containers, and
    /// the metrics and trace source the computations report to.
    /// </summary>
    internal static IServiceCollection AddTimeSeriesStore(this IServiceCollection services)
    {
        services.AddSingleton<ITimeSeriesRepositoryManager, TimeSeriesRepositoryManager>();
        services.AddSingleton<ITimeSeriesForecastDataRepositoryManager, TimeSeriesForecastDataRepositoryManager>();
        services.AddSingleton<ITimeSeriesDataContainerManager, TimeSeriesDataContainerManager>();
        services.AddMetrics();
        services.TryAddSingleton<ComputeManagerInstrumentation>();
        services.TryAddSingleton<TimeSeriesActivitySourcePublisher>();

        return services;
    }
}
