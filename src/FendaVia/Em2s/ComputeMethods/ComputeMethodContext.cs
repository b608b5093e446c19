using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.ComputeMethods;

/// <summary>
/// What a compute method works with during one computation of its target: the interval (UTC,
/// both ends included) and the data container the samples are read from and saved to.
/// </summary>
public sealed class ComputeMethodContext
{
    private readonly ITimeSeriesManager timeSeriesManager;
    private readonly TimeSeriesDataContainer dataContainer;

    internal ComputeMethodContext(
        ITimeSeriesManager timeSeriesManager,
        TimeSeriesDataContainer dataContainer,
        TimeSeriesBase target,
        DateTime startTime,
        DateTime endTime,
        CancellationToken cancellationToken)
    {
        this.timeSeriesManager = timeSeriesManager;
        this.dataContainer = dataContainer;
        Target = target;
        StartTime = startTime;
        EndTime = endTime;
        CancellationToken = cancellationToken;
    }

    public TimeSeriesBase Target { get; }

    public DateTime StartTime { get; }

    public DateTime EndTime { get; }

    public CancellationToken CancellationToken { get; }

    /// <summary>
    /// The data samples of <paramref name="timeSeries"/> within the interval.
    /// </summary>
    public Task<IReadOnlyList<DataSample<TValue>>> GetDataSamplesAsync<TValue>(TimeSeriesBase<TValue> timeSeries)
    {
        return GetDataSamplesAsync(timeSeries, StartTime, EndTime);
    }

    /// <summary>
    /// The data samples of <paramref name="timeSeries"/> between two times (UTC, both included),
    /// for methods that need more than the interval, such as whole periods.
    /// </summary>
    public async Task<IReadOnlyList<DataSample<TValue>>> GetDataSamplesAsync<TValue>(TimeSeriesBase<TValue> timeSeries, DateTime startTime, DateTime endTime)
    {
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

        IReadOnlyList<TimeSeriesDataSamples<TValue>> result = await timeSeriesManager.GetDataSamplesAsync(
            [timeSeries], new IntervalTimeSeriesQuery(startTime, endTime), dataContainer, CancellationToken);

        return result[0].DataSamples;
    }

    /// <summary>
    /// The latest data sample of <paramref name="timeSeries"/> at or before <paramref name="time"/>;
    /// null when it has none.
    /// </summary>
    public async Task<DataSample<TValue>?> GetDataSampleAsync<TValue>(TimeSeriesBase<TValue> timeSeries, DateTime time)
    {
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

        IReadOnlyList<TimeSeriesDataSamples<TValue>> result = await timeSeriesManager.GetDataSamplesAsync(
            [timeSeries], new InstantTimeSeriesQuery(time), dataContainer, CancellationToken);

        return result[0].DataSamples.LastOrDefault();
    }

    /// <summary>
    /// Saves computed samples of the target; a sample replaces the one the target holds at the
    /// same time.
    /// </summary>
    /// <exception cref="InvalidOperationException">The target does not hold values of type <typeparamref name="TValue"/>.</exception>
    public Task SaveDataSamplesAsync<TValue>(IReadOnlyList<DataSample<TValue>> dataSamples)
    {
        ValidationHelper.AllItemsAreNotNull(dataSamples, nameof(dataSamples));

        var target = Target as TimeSeriesBase<TValue>
            ?? throw new InvalidOperationException($"The time series '{Target.Name}' ({Target.Id}) does not hold values of type {typeof(TValue).Name}.");

        return timeSeriesManager.SaveDataSamplesAsync([new TimeSeriesDataSamples<TValue>(target, dataSamples)], dataContainer, CancellationToken);
    }
}
