using System.Diagnostics;

namespace FendaVia.Em2s.Traces;

/// <summary>
/// The activity source under which time-series work is traced; one instance for the process.
/// </summary>
public sealed class TimeSeriesActivitySourcePublisher : IDisposable
{
    public const string ActivitySourceName = "FendaVia.Em2s.TimeSeries";

    public ActivitySource ActivitySource { get; } = new(ActivitySourceName);

    public void Dispose()
    {
        ActivitySource.Dispose();
    }
}
