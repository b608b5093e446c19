using Lordetro.Em2s.Application.Observability;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.Traces;

namespace FendaVia.Em2s.Execution;

/// <summary>
/// What one computation is asked to compute. The options are frozen when the computation
/// starts; from then on they can no longer be changed.
/// </summary>
public abstract class ComputeOptionsBase
{
    private CancellationToken cancellationToken;
    private IProgress progress = FendaVia.Em2s.Progress.None;
    private bool isFrozen;

    private protected ComputeOptionsBase()
    {
    }

    public CancellationToken CancellationToken
    {
        get => cancellationToken;
        set
        {
            CheckNotFrozen();
            cancellationToken = value;
        }
    }

    public IProgress Progress
    {
        get => progress;
        set
        {
            ValidationHelper.IsNotNull(value, nameof(value));
            CheckNotFrozen();
            progress = value;
        }
    }

    public void Freeze()
    {
        isFrozen = true;
    }

    internal ComputationGraph BuildGraph(
        ITimeSeriesDependencyGraphInternal dependencyGraph,
        ComputeManagerInstrumentation metrics,
        TimeSeriesActivitySourcePublisher timeSeriesActivitySourcePublisher)
    {
        ValidationHelper.IsNotNull(dependencyGraph, nameof(dependencyGraph));

        return ComputationGraph.Create(GetTimeSeriesToCompute(dependencyGraph), dependencyGraph);
    }

    /// <summary>
    /// The series to compute, each with its period; a series may come more than once.
    /// </summary>
    private protected abstract IEnumerable<TimeSeriesInterval> GetTimeSeriesToCompute(ITimeSeriesDependencyGraphInternal dependencyGraph);

    private void CheckNotFrozen()
    {
        if (isFrozen)
        {
            throw new InvalidOperationException("The compute options are frozen: the computation has started.");
        }
    }
}
