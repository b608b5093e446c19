/*
 * A scheduled unit of work that performs one computation under the exclusive scope. Execute
 * attaches the scheduler's progress to the options and freezes them. It then holds the mutex
 * through ExclusiveComputationScope while ExecuteComputation runs, and hands the results to the
 * callback.
 */
using Lordetro.Em2s.Application.Observability;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Traces;

namespace FendaVia.Em2s.Runtime.Compute;

/// <summary>
/// Класс, обеспечивающий синхронизацию по входным параметрам выполнения задач 
/// </summary>
internal class TimeSeriesSynchronizedComputationTask : ITaskWorkflow
{
    #region local fields

    private readonly Action<ComputeResults> callback;
    private readonly RuntimeComputeManager       computeManager;
    private readonly ComputeOptionsBase        options;
    private readonly ComputeManagerInstrumentation          metrics;
    private readonly TimeSeriesActivitySourcePublisher timeSeriesActivitySourcePublisher;
    private readonly TimeSeriesComputeSynchronization    timeSeriesComputeSynchronization;

    #endregion

    public TimeSeriesSynchronizedComputationTask(
        RuntimeComputeManager          computeManager,
        TimeSeriesComputeSynchronization timeSeriesComputeSynchronization,
        ComputeOptionsBase options,
        ComputeManagerInstrumentation metrics,
        TimeSeriesActivitySourcePublisher timeSeriesActivitySourcePublisher,
        Action<ComputeResults> callback)
    {
        this.computeManager = computeManager;
        this.timeSeriesComputeSynchronization = timeSeriesComputeSynchronization;
        this.options                         = options;
        this.metrics                        = metrics;
        this.timeSeriesActivitySourcePublisher = timeSeriesActivitySourcePublisher;
        this.callback                        = callback;
    }

    public void Execute(ITaskExecutionContext taskExecutionContext)
    {
        // Progress is set before Freeze, and the scope below reports to this same sink while it
        // waits for the mutex.
        options.Progress = taskExecutionContext.Progress;
        options.Freeze();

        using (new ExclusiveComputationScope(timeSeriesComputeSynchronization,
                                             options.Progress,
                                             computeManager.Logger))
        {
            // Runs synchronously on this thread, which keeps acquiring and releasing the mutex on
            // one thread, as Mutex requires.
            var computeResults = computeManager.ExecuteComputation(options, computeManager.DgmlOptions, metrics, timeSeriesActivitySourcePublisher);

            // The callback runs while the mutex is still held. If ExecuteComputation throws, the
            // callback is skipped and the using block still releases the mutex.
            callback?.Invoke(computeResults);
        }
    }
}
