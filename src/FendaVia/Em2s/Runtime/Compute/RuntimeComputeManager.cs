/*
 * Runs a time series computation from end to end. Compute passes the options through each
 * registered enricher, gets a strategy from the factory, blocks on its launch and records Computed
 * or Failed on State. The strategy in turn reaches ExecuteComputation. That method builds a
 * computation graph from the options, replaces State with a new Running instance that it shares
 * with the graph's context, computes, and logs faults and duration. In a finally block it attempts
 * a DGML dump of the entity store and the context.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Lordetro.Em2s.Application.Observability;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.IO;
using FendaVia.Em2s.Runtime.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Runtime.Compute;

internal sealed class RuntimeComputeManager : IComputeManager
{
    public RuntimeComputeManager(
        IExecutionContext                                   executionContext,
        ITimeSeriesComputeStrategyFactory                   timeSeriesComputeStrategyFactory,
        IServiceProvider                                    serviceProvider,
        ILogger<RuntimeComputeManager>                      logger,
        IOptions<DgmlOptions>                               dgmlOptions,
        ITimeSeriesDependencyGraphFactory                   timeSeriesDependencyGraphFactory = null!)
    {
        ExecutionContext      = executionContext;
        this.timeSeriesComputeStrategyFactory = timeSeriesComputeStrategyFactory;
        this.serviceProvider       = serviceProvider;
        Logger                = logger;
        DgmlOptions           = dgmlOptions;
        State                     = new ComputationStateInfo(ComputationState.None);

        // An injected factory takes precedence over the entity store's graph, and the null default
        // lets the manager be built without one. The cast throws InvalidCastException if the
        // chosen graph lacks the internal interface.
        ITimeSeriesDependencyGraph? graph = timeSeriesDependencyGraphFactory != null
                                                ? timeSeriesDependencyGraphFactory.Create()
                                                : null;
        TimeSeriesDependencyGraph =
            (ITimeSeriesDependencyGraphInternal)(graph ?? executionContext.EntityStore.TimeSeriesDependencyGraph);
        // Falls back to an empty array when the provider returns null, so Compute can enumerate
        // enrichers without a null check.
        optionsEnrichers = serviceProvider.GetService<IEnumerable<IComputeOptionsBaseEnricher>>()
                           ?? Array.Empty<IComputeOptionsBaseEnricher>();
    }

    public ComputationStateInfo State { get; internal set; }

    public ComputeResults Compute(ComputeOptionsBase options)
    {
        ValidationHelper.IsNotNull(options);

        // Enrichers all mutate the same options instance and can see the dependency graph, before
        // the strategy reads the options.
        foreach (var optionsEnricher in optionsEnrichers) { optionsEnricher.Enrich(options, TimeSeriesDependencyGraph); }

        // A new strategy is requested on every call; its lifetime depends on how the container
        // registers it.
        var computeStrategy = timeSeriesComputeStrategyFactory.Create();
        var computeResults = AsyncHelper.RunSynchronously(() => computeStrategy.LaunchComputationAsync(serviceProvider, this, options));

        // A null result counts as failure: null ?? false gives false, so State becomes Failed and
        // null is returned. The write goes to whatever object State holds now, normally the
        // Running instance that ExecuteComputation installed.
        if (computeResults?.IsSucceeded ?? false)
        {
            State.State = ComputationState.Computed;
            return computeResults;
        }

        State.State = ComputationState.Failed;

        return computeResults;
    }

    internal IOptions<DgmlOptions> DgmlOptions { get; }

    internal IExecutionContext ExecutionContext { get; }

    internal ILogger<RuntimeComputeManager> Logger { get; }

    internal ITimeSeriesDependencyGraphInternal TimeSeriesDependencyGraph { get; }

    #region local fields

    private readonly IServiceProvider serviceProvider;
    private readonly ITimeSeriesComputeStrategyFactory timeSeriesComputeStrategyFactory;
    private readonly IEnumerable<IComputeOptionsBaseEnricher> optionsEnrichers;

    #endregion
}

public static class RuntimeComputeManagerExtensions
{
    internal static ComputeResults ExecuteComputation(
        this RuntimeComputeManager computeManager,
        ComputeOptionsBase options,
        IOptions<DgmlOptions> dgmlOptions,
        ComputeManagerInstrumentation metrics,
        Traces.TimeSeriesActivitySourcePublisher timeSeriesActivitySourcePublisher)
    {
        var stopWatch = new Stopwatch();
        stopWatch.Start();
        // Cancellation is checked only here, before the graph is built. A cancelled request
        // returns empty fault and computed lists and leaves State untouched.
        if (options.CancellationToken.IsCancellationRequested)
        {
            return new ComputeResults(Array.Empty<ComputeManagerFaultedTimeSeries>(),
                                      Array.Empty<ComputeManagerComputedTimeSeries>());
        }

        computeManager.Logger.LogDebug("Building computation graph");

        // The using declaration disposes the graph at method exit, after the finally block has
        // run, so the dump still sees an undisposed graph.
        using var       computationGraph = options.BuildGraph(computeManager.TimeSeriesDependencyGraph, metrics, timeSeriesActivitySourcePublisher);
        ComputeResults? results;

        // A fresh state object is assigned and handed to the context below. The context and the
        // later Computed or Failed update in Compute therefore share one instance.
        computeManager.State = new ComputationStateInfo(ComputationState.Running);

        computeManager.Logger.LogDebug("Compute graph built with {NbNodes} nodes", computationGraph.Nodes.Count);

        var context = new ComputeManagerContext(computeManager.ExecutionContext,
                                                options,
                                                computeManager.TimeSeriesDependencyGraph,
                                                computationGraph,
                                                computeManager.State);
        try
        {
            (string computeType, int nbTimeSeries) = GetComputeOptionsInfo(options);

            computeManager.Logger.LogDebug(
                                           "Start time series computation. Computation type={ComputationType}. Number of time series={NbTimeSeries}", computeType, nbTimeSeries);

            var computeStopWatch = Stopwatch.StartNew();
            // If Compute throws, the exception propagates after the dump in finally, and no
            // computation duration is recorded in metrics.
            results = computationGraph.Compute(context);

            computeStopWatch.Stop();
            computeManager.Logger.LogDebug(
                                           "Computation success = {ComputationSuccess} - Computed time series = {TimeSeriesToComputeCount} - Duration = {Duration} ms (compute type = {ComputeType})",
                                           results.IsSucceeded,
                                           results.ComputedTimeSeries.Count,
                                           computeStopWatch.ElapsedMilliseconds,
                                           options.GetType().Name);

            if (results.FaultedTimeSeries.Any())
            {
                computeManager.Logger.LogError("{NbComputeFaultedTimeSeries} time series failed to be computed", results.FaultedTimeSeries.Count);
                results.FaultedTimeSeries.ForEach(t => computeManager.Logger.LogError(t.Exception, "Time series {TimeSeriesName} ({TimeSeriesId}) was not successfully computed", t.Name, t.Id));
            }

            stopWatch.Stop();
            // The outer stopwatch covers graph building, computation and logging, unlike
            // computeStopWatch, which times only Compute.
            metrics.SetComputationDuration(stopWatch.ElapsedMilliseconds);
            return results;
        }
        finally { DumpComputationGraph(context, dgmlOptions.Value, computeManager.Logger); }
    }

    /// <summary>
    /// Used only for logging; any other options type is reported as "??" with 0 time series.
    /// </summary>
    private static (string computeType, int nbTimeSeries) GetComputeOptionsInfo(ComputeOptionsBase computeOptions) =>
        computeOptions switch
        {
            InputTimeSeriesComputeOptions options => (nameof(InputTimeSeriesComputeOptions), options.TimeSeries.Count),
            OutputTimeSeriesComputeOptions options => (nameof(OutputTimeSeriesComputeOptions), options.TimeSeries.Count),
            _ => ("??", 0)
        };

    private static void DumpComputationGraph(
        ComputeManagerContext context,
        DgmlOptions dgmlOptions,
        ILogger     logger)
    {
        ValidationHelper.IsNotNull(context);

        // Every failure, file I/O included, is logged instead of thrown. A dump called from
        // finally therefore cannot replace an exception raised by the computation.
        try
        {
            if (string.IsNullOrEmpty(dgmlOptions.DgmlDumpDirectory)) { return; }

            var graph = DgmlEntityStoreGraph.Build(context.ExecutionContext.EntityStore);

            // The file name combines a fixed base name with the current UTC time before being
            // placed in the dump directory.
            var timestampedOutputFileName = PathHelper
               .GetTimestampFileName("ComputeManagerDump.dgml", DateTime.UtcNow);
            timestampedOutputFileName = Path.Combine(dgmlOptions.DgmlDumpDirectory, timestampedOutputFileName);

            graph.AddComputationContext(context);
            using (StreamWriter writer = new StreamWriter(timestampedOutputFileName)) { graph.Save(writer); }

            logger.LogDebug(ComputeManagerResources.TraceDumpComputationGraph, timestampedOutputFileName);
        }
        catch (Exception exception) { logger.LogError(exception, ComputeManagerResources.TraceDumpComputationGraphFailed); }
    }
}
