/*
 * Bundles, for one run, the execution context, the options, the dependency graph, the ordered
 * computation graph and the shared state holder, each passed through ValidationHelper.IsNotNull.
 * ComputationGraph.Compute reads the options' progress and cancellation token and the dependency
 * graph's sources from it, and DgmlEntityStoreGraph reads the computation order from its graph.
 */
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Execution;

/// <summary>
/// What one running computation works with.
/// </summary>
internal sealed class ComputeManagerContext
{
    public ComputeManagerContext(
        IExecutionContext executionContext,
        ComputeOptionsBase options,
        ITimeSeriesDependencyGraphInternal dependencyGraph,
        ComputationGraph graph,
        ComputationStateInfo state)
    {
        ValidationHelper.IsNotNull(executionContext, nameof(executionContext));
        ValidationHelper.IsNotNull(options, nameof(options));
        ValidationHelper.IsNotNull(dependencyGraph, nameof(dependencyGraph));
        ValidationHelper.IsNotNull(graph, nameof(graph));
        ValidationHelper.IsNotNull(state, nameof(state));

        ExecutionContext = executionContext;
        Options = options;
        DependencyGraph = dependencyGraph;
        Graph = graph;
        State = state;
    }

    public IExecutionContext ExecutionContext { get; }

    public ComputeOptionsBase Options { get; }

    public ITimeSeriesDependencyGraphInternal DependencyGraph { get; }

    public ComputationGraph Graph { get; }

    public ComputationStateInfo State { get; }
}
