using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Gives each simulation a container of its own, named after its id.
/// </summary>
internal sealed class TimeSeriesDataContainerManager : ITimeSeriesDataContainerManager
{
    public TimeSeriesDataContainer GetDataContainer(Simulation simulation)
    {
        ValidationHelper.IsNotNull(simulation, nameof(simulation));

        return new TimeSeriesDataContainer($"simulation-{simulation.Id}");
    }
}
