namespace FendaVia.Em2s.Licensing;

/// <summary>
/// Reads and validates the licence keys of one format.
/// </summary>
public interface ILicenseProvider
{
    /// <summary>
    /// The provider name a <see cref="LicenseKey"/> gives to be read by this provider.
    /// </summary>
    string Name { get; }

    /// <exception cref="InvalidLicenseKeyException">The key is malformed or its signature does not verify.</exception>
    License Get(string key);

    LicenseValidationStatus Validate(License license);
}
