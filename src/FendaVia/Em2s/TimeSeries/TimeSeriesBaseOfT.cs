namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// A series whose data samples hold values of type <typeparamref name="TValue"/>.
/// </summary>
public abstract class TimeSeriesBase<TValue> : TimeSeriesBase
{
    /// <summary>
    /// The sample at the query's time or, failing that, the last one before it; null when the
    /// series has none up to then.
    /// </summary>
    public async Task<DataSample<TValue>?> GetDataSampleAsync(InstantTimeSeriesQuery query, CancellationToken cancellationToken = default)
    {
        var (manager, container) = GetDataStore();
        var samples = await manager.GetDataSamplesAsync([this], query, container, cancellationToken);

        return samples[0].DataSamples.LastOrDefault();
    }

    public override Task RefreshDataSampleTimesAsync(CancellationToken cancellationToken = default)
    {
        var (manager, container) = GetDataStore();

        return manager.RefreshDataSampleTimesAsync([this], container, cancellationToken);
    }
}
