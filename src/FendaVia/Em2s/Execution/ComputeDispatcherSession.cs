/*
 * Observed periods accumulate in a list until Dispose, which runs two computations through the
 * execution context's compute manager. The first uses output options over the observed periods,
 * and the second uses input options over the same list. Faults from each are logged as warnings
 * rather than thrown. A second Dispose does nothing, and appending after disposal throws
 * ObjectDisposedException.
 */
using FendaVia.Em2s.TimeSeries;
using Microsoft.Extensions.Logging;

namespace FendaVia.Em2s.Execution;

/// <summary>
/// Collects the series whose data was observed over a period, and computes them when disposed:
/// each series that has a compute method over its period, then the series computed from them.
/// </summary>
public sealed class ComputeDispatcherSession : IDisposable
{
    private readonly IExecutionContext executionContext;
    private readonly ILogger logger;
    private readonly List<TimeSeriesInterval> observed = new();
    private bool isDisposed;

    internal ComputeDispatcherSession(IExecutionContext executionContext, ILogger logger)
    {
        ValidationHelper.IsNotNull(executionContext, nameof(executionContext));
        ValidationHelper.IsNotNull(logger, nameof(logger));

        this.executionContext = executionContext;
        this.logger = logger;
    }

    public void AppendObservedCompute(DateTime startTime, DateTime endTime, TimeSeriesBase<double> timeSeries)
    {
        ObjectDisposedException.ThrowIf(isDisposed, this);

        observed.Add(new TimeSeriesInterval(timeSeries, startTime, endTime));
    }

    public void Dispose()
    {
        if (isDisposed)
        {
            return;
        }

        // The flag is set before computing, so if Compute throws, the session still counts as
        // disposed and a repeated Dispose does nothing.
        isDisposed = true;

        // With nothing observed, the compute manager is never called.
        if (observed.Count == 0)
        {
            return;
        }

        IComputeManager computeManager = executionContext.ComputeManager;
        LogFaults(computeManager.Compute(new OutputTimeSeriesComputeOptions(observed)));
        LogFaults(computeManager.Compute(new InputTimeSeriesComputeOptions(observed)));
    }

    private void LogFaults(ComputeResults results)
    {
        foreach (ComputeManagerFaultedTimeSeries faulted in results.FaultedTimeSeries)
        {
            logger.LogWarning(faulted.Exception, "The time series {TimeSeriesName} ({TimeSeriesId}) could not be computed.", faulted.Name, faulted.Id);
        }
    }
}
