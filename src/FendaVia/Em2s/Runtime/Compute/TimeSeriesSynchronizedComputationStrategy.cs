/*
 * Bridges the compute manager to the runtime scheduler. LaunchComputationAsync schedules a
 * TimeSeriesSynchronizedComputationTask with options that allow concurrent execution. It blocks
 * until the scheduled run finishes and returns the captured result as an already completed task.
 * Because the scheduler may run such tasks side by side, the synchronization object handed to each
 * task is what keeps the computations themselves one at a time.
 */
using Lordetro.Em2s.Application.Observability;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Traces;

namespace FendaVia.Em2s.Runtime.Compute;

/// <summary>
/// Класс , обеспечивающий синхронизированное по параметрам выполнение задач <see cref="TimeSeriesSynchronizedComputationTask"/>
/// </summary>
internal class TimeSeriesSynchronizedComputationStrategy : ITimeSeriesComputeStrategy
{
    #region local fields

    private readonly TimeSeriesComputeSynchronization timeSeriesComputeSynchronization;
    private readonly IRuntimeScheduler                     scheduler;
    private readonly IExecutionContext                   executionContext;
    private readonly ComputeManagerInstrumentation         metrics;
    private readonly TimeSeriesActivitySourcePublisher     timeSeriesActivitySourcePublisher;

    #endregion


    public TimeSeriesSynchronizedComputationStrategy(
        TimeSeriesComputeSynchronization      timeSeriesComputeSynchronization,
        IExecutionContext               executionContext,
        IRuntimeScheduler                   scheduler,
        ComputeManagerInstrumentation                      metrics,
        TimeSeriesActivitySourcePublisher timeSeriesActivitySourcePublisher)
    {
        this.timeSeriesComputeSynchronization = timeSeriesComputeSynchronization;
        this.executionContext                 = executionContext;
        this.scheduler                        = scheduler;
        this.metrics                          = metrics;
        this.timeSeriesActivitySourcePublisher = timeSeriesActivitySourcePublisher;
    }

    public Task<ComputeResults> LaunchComputationAsync(
        IServiceProvider    serviceProvider,
        RuntimeComputeManager computeManager,
        ComputeOptionsBase  options)
    {
        // Filled only by the task's callback. If the task fails before invoking it, the returned
        // task carries null, which Compute treats as failure.
        ComputeResults? results = null;
        // The wait uses TimeSpan.MaxValue as its timeout, so the calling thread is held until the
        // scheduled task ends.
        scheduler.Run(executionContext,
                      LocalizableString.FromResource(() => RuntimeResources.TimeSeriesComputationTask),
                      _ => new TimeSeriesSynchronizedComputationTask(computeManager,
                                                                     timeSeriesComputeSynchronization,
                                                                     options,
                                                                     metrics,
                                                                     timeSeriesActivitySourcePublisher,
                                                                     res => { results = res; }),
                      ComputeTaskOptions.Create()).Wait(TimeSpan.MaxValue, true);

        return Task.FromResult(results);
    }
}
