namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// One value of a series at a time (UTC).
/// </summary>
public sealed class DataSample<TValue>
{
    public DataSample(DateTime time, TValue value)
    {
        Time = time;
        Value = value;
    }

    public DateTime Time { get; }

    public TValue Value { get; }
}
