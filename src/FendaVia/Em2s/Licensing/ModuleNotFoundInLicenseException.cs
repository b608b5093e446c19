namespace FendaVia.Em2s.Licensing;

/// <summary>
/// Installed modules are not covered by the licence.
/// </summary>
public class ModuleNotFoundInLicenseException : LicenseException
{
    public ModuleNotFoundInLicenseException(string[] moduleNames)
        : base($"The following modules are not covered by the license: {string.Join(", ", moduleNames)}")
    {
    }
}
