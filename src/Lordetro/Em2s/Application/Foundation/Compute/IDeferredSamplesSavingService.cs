namespace Lordetro.Em2s.Application.Foundation.Compute;

/// <summary>
/// Saves the samples that wait for their version to run: the first sample of each series whose
/// source gives a default value, followed by the computation of the series.
/// </summary>
public interface IDeferredSamplesSavingService
{
    Task SaveAsync();
}
