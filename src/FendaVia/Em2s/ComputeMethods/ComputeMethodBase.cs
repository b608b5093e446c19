using System.Text.Json.Serialization;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.ComputeMethods;

/// <summary>
/// How a series is computed from other series. The series holding the method is its target; the
/// computation runs the method over an interval, once every source has been computed.
/// </summary>
[JsonConverter(typeof(TypeNameJsonConverter<ComputeMethodBase>))]
public abstract class ComputeMethodBase
{
    /// <summary>
    /// The series the target is computed from; the dependency graph reads them once, when it is
    /// built.
    /// </summary>
    public abstract IEnumerable<TimeSeriesBase> GetSources();

    /// <summary>
    /// Reads the sources' data samples through <paramref name="context"/>, computes the target's
    /// samples over the context's interval and saves them through the context.
    /// </summary>
    public abstract Task ComputeAsync(ComputeMethodContext context);
}
