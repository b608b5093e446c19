/*
 * Wraps the forecast samples that a save stored; the constructor rejects a null list, so
 * SavedDataSamples is never null.
 */
namespace FendaVia.Em2s.TimeSeries.ForecastData;

public sealed class SavedForecastDataSamplesResult<TValue>
{
    public SavedForecastDataSamplesResult(IReadOnlyList<TimeSeriesForecastDataSamples<TValue>> savedDataSamples)
    {
        ValidationHelper.IsNotNull(savedDataSamples, nameof(savedDataSamples));

        SavedDataSamples = savedDataSamples;
    }

    public IReadOnlyList<TimeSeriesForecastDataSamples<TValue>> SavedDataSamples { get; }
}
