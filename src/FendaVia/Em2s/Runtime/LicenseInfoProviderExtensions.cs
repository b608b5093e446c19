namespace FendaVia.Em2s.Runtime;

public static class LicenseInfoProviderExtensions
{
    /// <summary>
    /// True when the licence is valid or not checked. A missing provider means no licence check is
    /// set up, so it counts as disabled.
    /// </summary>
    public static bool IsLicenseValidOrLicenseCheckDisabled(this ILicenseInfoProvider? licenseInfoProvider)
    {
        return licenseInfoProvider is null ||
               licenseInfoProvider.Status is LicenseStatus.Checked or LicenseStatus.NotChecked;
    }
}
