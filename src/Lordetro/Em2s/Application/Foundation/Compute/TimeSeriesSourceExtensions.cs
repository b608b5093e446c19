using Microsoft.Extensions.DependencyInjection;

using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime;
using Lordetro.Em2s.Application.Foundation.Core;
using Lordetro.Em2s.Application.Scheduler;

namespace Lordetro.Em2s.Application.Foundation.Compute;

internal static class TimeSeriesSourceExtensions
{
    private static readonly Guid DeferredSamplesSavingTaskId = new("3f0c2b8e-5a61-4d2e-9b7a-0d6c1e4f2a91");

    /// <summary>
    /// Registers the deferred sample saving service through the versioned registration helper,
    /// and the task that runs it once each version has started.
    /// </summary>
    public static void AddDeferredSampleService(this IServiceCollection services)
    {
        services.AddVersioned<IDeferredSamplesSavingService, DeferredSamplesSavingService>();
        services.AddTransient<TimeSeriesSourceDefaultValueManager>();
        services.AddTransient<IComputeDispatcherSessionFactory, ComputeDispatcherSessionFactory>();

        ScheduledTaskRegistrations.Get(services).Add(new ScheduledTaskDefinition(
            LocalizableString.FromString("Deferred samples saving"),
            _ => new DeferredSamplesSavingTaskWorkflow(),
            new ScheduledTaskOptions { RunImmediatelyAfterStartup = true }.WithUniqueId(DeferredSamplesSavingTaskId)));
    }
}
