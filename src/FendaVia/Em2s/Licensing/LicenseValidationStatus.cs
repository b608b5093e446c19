namespace FendaVia.Em2s.Licensing;

/// <summary>
/// The outcome of validating a licence.
/// </summary>
public enum LicenseValidationStatus
{
    Valid,
    LicenseKeyIsInvalid,
    Expired
}
