using FendaVia.Em2s.ComputeMethods;

namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// A series of numbers, measured or computed with <see cref="ComputeMethod"/>.
/// </summary>
public class ScalarTimeSeries : TimeSeriesBase<double>
{
    public ComputeMethodBase? ComputeMethod { get; set; }

    /// <summary>
    /// The series holding the limits and the target this series is compared with.
    /// </summary>
    public EntityReference<ScalarTimeSeries>? CriticalUpperThresholdReference { get; set; }

    public EntityReference<ScalarTimeSeries>? WarningUpperThresholdReference { get; set; }

    public EntityReference<ScalarTimeSeries>? CriticalLowerThresholdReference { get; set; }

    public EntityReference<ScalarTimeSeries>? WarningLowerThresholdReference { get; set; }

    public EntityReference<ScalarTimeSeries>? TargetReference { get; set; }

    protected internal override ComputeMethodBase? ComputeMethodInternal => ComputeMethod;
}
