namespace FendaVia.Em2s.Licensing;

/// <summary>
/// The licence does not allow the application to run.
/// </summary>
public class LicenseException : Exception
{
    public LicenseException(string message)
        : base(message)
    {
    }
}
