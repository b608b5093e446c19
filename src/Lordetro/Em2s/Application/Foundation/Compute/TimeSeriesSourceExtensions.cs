using Microsoft.Extensions.DependencyInjection;

using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime;

namespace Lordetro.Em2s.Application.Foundation.Compute;

internal static class TimeSeriesSourceExtensions
{
    /// <summary>
    /// Registers the deferred sample saving service through the versioned registration helper.
    /// </summary>
    public static void AddDeferredSampleService(this IServiceCollection services)
    {
        services.AddVersioned<IDeferredSamplesSavingService, DeferredSamplesSavingService>();
    }
}
