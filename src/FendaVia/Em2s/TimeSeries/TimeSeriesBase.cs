using FendaVia.Em2s.ComputeMethods;
using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// A series of time-stamped values held by an entity of the configuration.
/// </summary>
public abstract class TimeSeriesBase : EntityBase
{
    public DateTime? FirstDataSampleTime { get; internal set; }

    public DateTime? LastDataSampleTime { get; internal set; }

    /// <summary>
    /// Where the samples of a measured series come from; null for a computed series.
    /// </summary>
    public TimeSeriesSourceBase? Source { get; set; }

    public Quantity? Quantity { get; set; }

    /// <summary>
    /// The sources given at the last <see cref="Initialize"/>; empty until then.
    /// </summary>
    protected internal IReadOnlyList<TimeSeriesBase> CachingSources { get; private set; } = [];

    /// <summary>
    /// Called once the dependency graph of the store is built, with the sources the graph lists
    /// for this series.
    /// </summary>
    public void Initialize(IReadOnlyList<TimeSeriesBase> cachingSources)
    {
        ValidationHelper.AllItemsAreNotNull(cachingSources, nameof(cachingSources));

        CachingSources = cachingSources;
    }

    /// <summary>
    /// Sets <see cref="FirstDataSampleTime"/> and <see cref="LastDataSampleTime"/> from what the
    /// data container of the series' store holds.
    /// </summary>
    public abstract Task RefreshDataSampleTimesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// The connector of a source is held by the source, outside the store, so its fault series is
    /// given the services of this series to read its samples through.
    /// </summary>
    protected override void OnInitialize(ISimulationLoadingContext context)
    {
        if (Source is IDataConnectorTimeSeriesSource { DataConnector.ExecutionFaultTimeSeries: { } faultSeries } && ServiceProvider is { } services)
        {
            faultSeries.SetServiceProvider(services);
        }
    }

    /// <summary>
    /// The time-series manager and the data container of the store the series is loaded in.
    /// </summary>
    private protected (ITimeSeriesManager Manager, TimeSeriesDataContainer Container) GetDataStore()
    {
        var services = ServiceProvider ?? throw new InvalidOperationException($"The time series '{this.GetFullName()}' is not loaded in an entity store.");
        var simulation = services.GetService<IEntityStore>().Simulation;

        return (services.GetService<ITimeSeriesManager>(), services.GetService<ITimeSeriesDataContainerManager>().GetDataContainer(simulation));
    }

    /// <summary>
    /// The method this series is computed with; null for a series that is not computed.
    /// </summary>
    protected internal virtual ComputeMethodBase? ComputeMethodInternal => null;

    /// <summary>
    /// The series this one is computed from: by default, the sources of its compute method. The
    /// dependency graph reads them once, when it is built.
    /// </summary>
    protected internal virtual IEnumerable<TimeSeriesBase> GetDeclaredSources() => ComputeMethodInternal?.GetSources() ?? [];
}
