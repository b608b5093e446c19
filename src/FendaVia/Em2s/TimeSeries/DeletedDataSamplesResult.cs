/*
 * Carries the number of data samples a deletion removed, as DeleteDataSamplesAsync returns it.
 */
namespace FendaVia.Em2s.TimeSeries;

public sealed class DeletedDataSamplesResult
{
    public DeletedDataSamplesResult(long deletedDataSamplesCount)
    {
        DeletedDataSamplesCount = deletedDataSamplesCount;
    }

    public long DeletedDataSamplesCount { get; }
}
