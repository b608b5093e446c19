namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// <paramref name="Target"/> is computed from <paramref name="Source"/>.
/// </summary>
internal sealed record TimeSeriesDependency(TimeSeriesBase Source, TimeSeriesBase Target);
