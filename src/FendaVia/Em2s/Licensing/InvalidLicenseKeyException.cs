namespace FendaVia.Em2s.Licensing;

/// <summary>
/// The licence key is malformed or its signature does not verify.
/// </summary>
public class InvalidLicenseKeyException : LicenseException
{
    public InvalidLicenseKeyException(string message)
        : base(message)
    {
    }
}
