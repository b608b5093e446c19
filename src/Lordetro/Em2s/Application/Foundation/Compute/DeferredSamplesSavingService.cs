using Lordetro.Em2s.Application.Foundation.Core;

namespace Lordetro.Em2s.Application.Foundation.Compute;

/// <summary>
/// One per version, on that version's entity store and time-series manager.
/// </summary>
internal sealed class DeferredSamplesSavingService(TimeSeriesSourceDefaultValueManager defaultValueManager) : IDeferredSamplesSavingService
{
    public Task SaveAsync()
    {
        return defaultValueManager.ApplyAsync();
    }
}
