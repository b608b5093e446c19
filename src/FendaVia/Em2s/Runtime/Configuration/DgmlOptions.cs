namespace FendaVia.Em2s.Runtime.Configuration;

/// <summary>
/// Configures the behavior of DGML
/// </summary>
public class DgmlOptions
{
    /// <summary>
    /// Directory where dgml files are issued
    /// </summary>
    public string DgmlDumpDirectory { get; set; }
}
