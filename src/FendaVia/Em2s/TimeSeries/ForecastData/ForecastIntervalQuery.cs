namespace FendaVia.Em2s.TimeSeries.ForecastData;

/// <summary>
/// Asks for the forecasts made between two times (UTC).
/// </summary>
public sealed class ForecastIntervalQuery
{
    public ForecastIntervalQuery(DateTime startTime, DateTime endTime)
    {
        ValidationHelper.IsTrue(startTime <= endTime, nameof(endTime));

        StartTime = startTime;
        EndTime = endTime;
    }

    public DateTime StartTime { get; }

    public DateTime EndTime { get; }
}
