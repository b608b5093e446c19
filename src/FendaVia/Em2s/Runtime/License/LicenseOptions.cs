namespace FendaVia.Em2s.Runtime.License;

/// <summary>
/// The options used to configure the Licensing.
/// </summary>
public class LicenseOptions
{
    /// <summary>
    /// The license key
    /// </summary>
    public string Key { get; set; }
}
