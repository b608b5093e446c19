using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Keeps the data containers the time-series managers read and write.
/// </summary>
public interface ITimeSeriesDataContainerManager
{
    /// <summary>
    /// The container holding the data samples of <paramref name="simulation"/>; the same for
    /// every version the simulation runs.
    /// </summary>
    TimeSeriesDataContainer GetDataContainer(Simulation simulation);
}
