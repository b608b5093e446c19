namespace FendaVia.Em2s.Runtime.Acquisition;

/// <summary>
/// Options for the Acquisition module
/// </summary>
public class AcquisitionOptions
{
    /// <summary>
    /// Initialized so the nested thresholds are never null by default.
    /// </summary>
    public DurationSinceLastAcquisitionOptions DurationSinceLastAcquisition { get; set; } = new ();
}
