using FendaVia.Em2s.ComputeMethods;

namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// <paramref name="Target"/> is computed from <paramref name="Source"/>, with
/// <paramref name="ComputeMethod"/> (null when the target declares its sources without one).
/// </summary>
internal sealed record TimeSeriesDependency(TimeSeriesBase Source, TimeSeriesBase Target, ComputeMethodBase? ComputeMethod);
