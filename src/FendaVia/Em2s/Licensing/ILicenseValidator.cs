namespace FendaVia.Em2s.Licensing;

/// <summary>
/// Reads and validates licence keys.
/// </summary>
public interface ILicenseValidator
{
    /// <summary>
    /// Returns the licence a key carries.
    /// </summary>
    /// <exception cref="InvalidLicenseKeyException">The key is malformed or its signature does not verify.</exception>
    License Get(LicenseKey licenseKey);

    /// <summary>
    /// Tells whether a licence is still valid.
    /// </summary>
    LicenseValidationStatus Validate(License license);
}
