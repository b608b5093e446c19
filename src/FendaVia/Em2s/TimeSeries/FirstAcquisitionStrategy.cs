namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// How far back a connector's first acquisition reaches.
/// </summary>
public class FirstAcquisitionStrategy
{
    /// <summary>
    /// The first acquisition reads this far back from the time it runs; null: from the start
    /// of the data the connector holds.
    /// </summary>
    public TimeSpan? Depth { get; set; }

    /// <summary>
    /// The time the first acquisition starts from; DateTime.MinValue when it reads everything.
    /// </summary>
    public DateTime GetStartTime(DateTime nowUtc)
    {
        return Depth is { } depth ? nowUtc - depth : DateTime.MinValue;
    }
}
