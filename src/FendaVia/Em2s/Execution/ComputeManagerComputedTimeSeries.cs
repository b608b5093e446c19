/*
 * Keeps the series object itself, whereas the faulted record copies only the series' identifier
 * and name.
 */
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Execution;

/// <summary>
/// A series a computation computed.
/// </summary>
public sealed class ComputeManagerComputedTimeSeries
{
    public ComputeManagerComputedTimeSeries(TimeSeriesBase timeSeries)
    {
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

        TimeSeries = timeSeries;
    }

    public TimeSeriesBase TimeSeries { get; }
}
