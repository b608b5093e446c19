using FendaVia.Em2s.ComputeMethods;

namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// A series of numbers, measured or computed with <see cref="ComputeMethod"/>.
/// </summary>
public class ScalarTimeSeries : TimeSeriesBase<double>
{
    public ComputeMethodBase? ComputeMethod { get; set; }

    protected internal override ComputeMethodBase? ComputeMethodInternal => ComputeMethod;
}
