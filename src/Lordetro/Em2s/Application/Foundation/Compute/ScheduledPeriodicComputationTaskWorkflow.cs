/*
 * Finds every scalar time series whose compute method's exact type is one of the registered
 * scheduled computations, and refreshes their last sample times from the current simulation's data
 * container. It then opens one compute session and queues, for each series, a computation from its
 * last sample up to the start of the current hour. A series is skipped when it has no samples, has
 * samples later than now, or is already past that hour start. When no series match, progress is
 * reported as complete and nothing else runs.
 */
using Microsoft.Extensions.Logging;

using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;

using Lordetro.Em2s.Application.TimeSeries;

namespace Lordetro.Em2s.Application.Foundation.Compute;

internal class ScheduledPeriodicComputationTaskWorkflow : ITaskWorkflow
{
    public void Execute(ITaskExecutionContext context)
    {
        var registeredComputation = context.GetService<IEnumerable<ScheduledComputationRegistration>>();
        // Types are compared with ==, so a series whose compute method is a subclass of a
        // registered type is not picked up.
        var computeMethodToHandle = registeredComputation.Select(r => r.Type).ToArray();
        var timeSeries = context.EntityStore.GetAll<ScalarTimeSeries>().Where(ts => ts.ComputeMethod != null && computeMethodToHandle.Any(c => c == ts.ComputeMethod.GetType())).ToArray();

        var logger = context.GetService<ILogger<ScheduledPeriodicComputationTaskWorkflow>>();

        if (!timeSeries.Any())
        {
            // Reports full progress so an empty run still shows as finished.
            context.Progress.Report(1, 1);
            logger.LogInformation("No time series to recompute have been found");
            return;
        }
        logger.LogInformation($"{timeSeries.Length} time series to compute");

        var currentTime = context.TimeService.GetCurrentUtcTimeInSeconds();
        // Recomputation stops at the start of the current hour rather than the exact current
        // second (an hour rounded up would be in the future).
        var roundedToHourCurrentTime = currentTime.Round(TimeSpan.FromHours(1));
        // For example, if rounding 10:40 gives 11:00, it is moved back to 10:00, while 10:20
        // rounding to 10:00 stays as is.
        if (roundedToHourCurrentTime > currentTime)
        {
            roundedToHourCurrentTime = roundedToHourCurrentTime.AddHours(-1);
        }

        var dataContainer = context.GetService<ITimeSeriesDataContainerManager>().GetDataContainer(context.ExecutionContext.Simulation);
        // Must run before the loop, because the skip checks below read LastDataSampleTime, which
        // this refresh updates; the async call is waited on synchronously.
        AsyncHelper.RunSynchronously(() => context.GetService<ITimeSeriesManager>().RefreshDataSampleTimesAsync(timeSeries, dataContainer, context.CancellationToken));

        // One session serves all the series and is disposed when Execute returns.
        using var computeDispatcher = context.ExecutionContext.StartComputeSession(logger);
        foreach (var scalarTimeSeries in timeSeries)
        {
            if (!scalarTimeSeries.LastDataSampleTime.HasValue)
            {
                logger.LogDebug("Computation skipped for the time series {TimeSeriesFullName} ({TimeSeriesId}) because it is empty.", scalarTimeSeries.GetFullName(), scalarTimeSeries.Id);
                continue;
            }

            var lastDataSampleTime = scalarTimeSeries.LastDataSampleTime.Value;
            // This check comes before the hour check, so a series with future samples logs as
            // skipped for that reason and not as up to date.
            if (lastDataSampleTime > currentTime)
            {
                logger.LogDebug("Computation Skipped for the time series {TimeSeriesFullName} ({TimeSeriesId}) because it contains samples in the future.", scalarTimeSeries.GetFullName(), scalarTimeSeries.Id);
                continue;
            }

            // Samples from the current hour on are recomputed at the next run.
            if (lastDataSampleTime > roundedToHourCurrentTime)
            {
                logger.LogDebug("Computation skipped for the time series {TimeSeriesFullName} ({TimeSeriesId}) because it is up to date.", scalarTimeSeries.GetFullName(), scalarTimeSeries.Id);
                continue;
            }

            // A last sample exactly at the hour start is still queued, because only a strictly
            // later one is skipped. For example, with the last sample at 08:00 and the time now
            // 10:40, the range is 08:00 to 10:00.
            computeDispatcher.AppendObservedCompute(lastDataSampleTime,
                roundedToHourCurrentTime, scalarTimeSeries);
        }
    }
}
