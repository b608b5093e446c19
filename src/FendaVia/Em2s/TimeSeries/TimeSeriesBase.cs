using FendaVia.Em2s.ComputeMethods;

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
    /// The method this series is computed with; null for a series that is not computed.
    /// </summary>
    protected internal virtual ComputeMethodBase? ComputeMethodInternal => null;

    /// <summary>
    /// The series this one is computed from: by default, the sources of its compute method. The
    /// dependency graph reads them once, when it is built.
    /// </summary>
    protected internal virtual IEnumerable<TimeSeriesBase> GetDeclaredSources() => ComputeMethodInternal?.GetSources() ?? [];
}
