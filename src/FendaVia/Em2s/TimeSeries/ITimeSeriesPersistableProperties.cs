namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Properties of a series that a caller saves beside its data samples.
/// </summary>
public interface ITimeSeriesPersistableProperties
{
}
