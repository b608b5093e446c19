namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// A data connector: the link through which the samples of acquired series arrive.
/// </summary>
public class Connector : EntityBase
{
    public FirstAcquisitionStrategy FirstAcquisitionStrategy { get; set; } = new();

    /// <summary>
    /// The series where the connector writes 0 while it acquires without fault, and another value
    /// otherwise.
    /// </summary>
    public ScalarTimeSeries? ExecutionFaultTimeSeries { get; set; }
}
