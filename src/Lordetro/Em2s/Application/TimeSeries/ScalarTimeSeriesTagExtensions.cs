/*
 * Tells whether a scalar time series carries a given tag, and refuses a null series.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace Lordetro.Em2s.Application.TimeSeries;

public static class ScalarTimeSeriesTagExtensions
{
    public static bool HasTimeSeriesTag(this ScalarTimeSeries timeSeries, string tag)
    {
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

        return timeSeries.Tags.Contains(tag);
    }
}
