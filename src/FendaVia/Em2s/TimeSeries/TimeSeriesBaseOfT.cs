namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// A series whose data samples hold values of type <typeparamref name="TValue"/>.
/// </summary>
public abstract class TimeSeriesBase<TValue> : TimeSeriesBase
{
}
