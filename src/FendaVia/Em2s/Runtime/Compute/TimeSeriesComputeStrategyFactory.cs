/*
 * Resolves the synchronized computation strategy from the service provider on each Create call;
 * GetRequiredService throws if that type is not registered.
 */
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s.Runtime.Compute;

internal class TimeSeriesComputeStrategyFactory : ITimeSeriesComputeStrategyFactory
{
    private readonly IServiceProvider serviceProvider = null!;

    public TimeSeriesComputeStrategyFactory(IServiceProvider serviceProvider)
    {
        this.serviceProvider = serviceProvider;
    }

    public ITimeSeriesComputeStrategy Create() => serviceProvider.GetRequiredService<TimeSeriesSynchronizedComputationStrategy>();
}
