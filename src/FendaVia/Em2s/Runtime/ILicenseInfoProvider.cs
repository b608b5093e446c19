namespace FendaVia.Em2s.Runtime;

/// <summary>
/// Gives the outcome of the licence check.
/// </summary>
public interface ILicenseInfoProvider
{
    /// <summary>
    /// The licence status. Reading it validates the licence key on first access.
    /// </summary>
    LicenseStatus Status { get; }

    /// <summary>
    /// The licence read from the key; null unless <see cref="Status"/> is Checked, Expired or
    /// InvalidApplicationName.
    /// </summary>
    Licensing.License License { get; }
}
