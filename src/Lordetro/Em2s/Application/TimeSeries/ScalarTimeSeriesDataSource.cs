using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace Lordetro.Em2s.Application.TimeSeries;

/// <summary>
/// The values of a scalar time series; addressed by the series' identifier unless the node sets
/// its own.
/// </summary>
public class ScalarTimeSeriesDataSource : ScalarDataSource
{
    public ScalarTimeSeriesDataSource(ScalarTimeSeries timeSeries)
        : base(timeSeries?.Id ?? Guid.Empty)
    {
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

        TimeSeries = timeSeries!;
    }

    public ScalarTimeSeries TimeSeries { get; }
}
