/*
 * Checks that a licence key names this validator's single provider and then hands the key to that
 * provider to read. Licences are passed to the same provider for validation. A key naming any
 * other provider fails with InvalidLicenseKeyException before the provider sees it.
 */
namespace FendaVia.Em2s.Licensing;

/// <summary>
/// Hands licence keys to the provider they name.
/// </summary>
public class LicenseValidator : ILicenseValidator
{
    private readonly ILicenseProvider provider;

    public LicenseValidator(ILicenseProvider provider)
    {
        ValidationHelper.IsNotNull(provider, nameof(provider));
        this.provider = provider;
    }

    public License Get(LicenseKey licenseKey)
    {
        ValidationHelper.IsNotNull(licenseKey, nameof(licenseKey));

        // The string comparison is ordinal and case-sensitive, so a provider name that differs
        // only in letter case is rejected.
        if (licenseKey.ProviderName != provider.Name)
        {
            throw new InvalidLicenseKeyException($"The license key is meant for the provider '{licenseKey.ProviderName}', not '{provider.Name}'");
        }

        return provider.Get(licenseKey.Key);
    }

    public LicenseValidationStatus Validate(License license)
    {
        ValidationHelper.IsNotNull(license, nameof(license));
        return provider.Validate(license);
    }
}
