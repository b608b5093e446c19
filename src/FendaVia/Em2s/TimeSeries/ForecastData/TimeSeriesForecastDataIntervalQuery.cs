namespace FendaVia.Em2s.TimeSeries.ForecastData;

/// <summary>
/// Asks for the samples between two times (UTC) of the forecast made at
/// <see cref="ForecastTime"/>.
/// </summary>
public sealed class TimeSeriesForecastDataIntervalQuery
{
    public TimeSeriesForecastDataIntervalQuery(DateTime forecastTime, DateTime startTime, DateTime endTime)
    {
        ValidationHelper.IsTrue(startTime <= endTime, nameof(endTime));

        ForecastTime = forecastTime;
        StartTime = startTime;
        EndTime = endTime;
    }

    public DateTime ForecastTime { get; }

    public DateTime StartTime { get; }

    public DateTime EndTime { get; }
}
