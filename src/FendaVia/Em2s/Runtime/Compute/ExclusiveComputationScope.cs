/*
 * Serializes time series computations on one shared mutex for the life of a using block. The
 * constructor opens a logging scope tagged with a new Guid, then takes the mutex. If the mutex is
 * not free within 100 ms, it reports and logs that a computation is running, blocks with no limit,
 * and then reports that work is resuming. Dispose releases the mutex and closes the logging scope.
 * It must run on the thread that acquired the mutex, because a Mutex is owned by a thread.
 */
using Microsoft.Extensions.Logging;
using Nito.AsyncEx;
using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.Runtime.Compute;

/// <summary>
/// Provides a scope during which the execution context is in exclusive computation mode.
/// </summary>
internal sealed class ExclusiveComputationScope : IDisposable
{
    private readonly IDisposable?                       loggingScope;
    private readonly TimeSeriesComputeSynchronization timeSeriesComputeSynchronization;

    public ExclusiveComputationScope(TimeSeriesComputeSynchronization timeSeriesComputeSynchronization, IProgress progress, ILogger logger)
    {
        ValidationHelper.IsNotNull(timeSeriesComputeSynchronization);
        ValidationHelper.IsNotNull(progress);

        this.timeSeriesComputeSynchronization = timeSeriesComputeSynchronization;
        loggingScope                           = logger.BeginScope(Guid.NewGuid());

        // The short wait lets the common uncontended case skip the progress messages.
        if (this.timeSeriesComputeSynchronization.ComputationInProgress.WaitOne(TimeSpan.FromMilliseconds(100))) { return; }

        // means compute operation is ongoing

        progress.Report(RuntimeResources.ComputationAlreadyInProgress);
        logger.LogInformation(RuntimeResources.ComputationAlreadyInProgress);
        this.timeSeriesComputeSynchronization.ComputationInProgress.WaitOne();
        logger.LogInformation(RuntimeResources.ComputationResuming);
        progress.Report(RuntimeResources.ComputationResuming);
    }

    public void Dispose()
    {
        CheckObjectState();

        timeSeriesComputeSynchronization.ComputationInProgress.ReleaseMutex();
        loggingScope?.Dispose();
    }

    private void CheckObjectState()
    {
        if (timeSeriesComputeSynchronization.ComputationInProgress == null)
            throw new ObjectDisposedException("The 'ComputationInProgress' mutex was already disposed");
    }
}
