namespace FendaVia.Em2s.TimeSeries.ForecastData;

/// <summary>
/// The times (UTC) at which forecasts of a series were made.
/// </summary>
public sealed class TimeSeriesForecasts
{
    public TimeSeriesForecasts(TimeSeriesBase timeSeries, IReadOnlyList<DateTime> forecastTimes)
    {
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
        ValidationHelper.IsNotNull(forecastTimes, nameof(forecastTimes));

        TimeSeries = timeSeries;
        ForecastTimes = forecastTimes;
    }

    public TimeSeriesBase TimeSeries { get; }

    public IReadOnlyList<DateTime> ForecastTimes { get; }
}
