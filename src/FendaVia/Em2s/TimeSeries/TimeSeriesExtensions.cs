namespace FendaVia.Em2s.TimeSeries;

public static class TimeSeriesExtensions
{
    /// <summary>
    /// The name the series is shown with in logs and lists; its id when it has no name.
    /// </summary>
    public static string GetFullName(this TimeSeriesBase timeSeries)
    {
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

        return string.IsNullOrWhiteSpace(timeSeries.Name) ? timeSeries.Id.ToString() : timeSeries.Name;
    }

    /// <summary>
    /// Sets the first and last data sample times of each series from what the data container
    /// holds, since the entities are loaded without them.
    /// </summary>
    public static async Task RefreshDataSampleTimesAsync<TValue>(this ITimeSeriesManager timeSeriesManager, IEnumerable<TimeSeriesBase<TValue>> timeSeries,
        TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(timeSeriesManager, nameof(timeSeriesManager));
        ValidationHelper.AllItemsAreNotNull(timeSeries, nameof(timeSeries));

        foreach (TimeSeriesBase<TValue> series in timeSeries)
        {
            ITimeSeriesProperties properties = await timeSeriesManager.GetPropertiesAsync(series, dataContainer, cancellationToken);
            series.FirstDataSampleTime = properties.FirstDataSampleTime;
            series.LastDataSampleTime = properties.LastDataSampleTime;
        }
    }
}
