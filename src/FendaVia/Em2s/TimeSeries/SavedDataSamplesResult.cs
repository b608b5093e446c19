/*
 * Wraps the samples that a save stored, per series; the null check guarantees that
 * SavedDataSamples is never null.
 */
namespace FendaVia.Em2s.TimeSeries;

public sealed class SavedDataSamplesResult<TValue>
{
    public SavedDataSamplesResult(IReadOnlyList<TimeSeriesDataSamples<TValue>> savedDataSamples)
    {
        ValidationHelper.IsNotNull(savedDataSamples, nameof(savedDataSamples));

        SavedDataSamples = savedDataSamples;
    }

    public IReadOnlyList<TimeSeriesDataSamples<TValue>> SavedDataSamples { get; }
}
