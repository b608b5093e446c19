namespace FendaVia.Em2s.Licensing;

/// <summary>
/// The content of a verified licence key.
/// </summary>
public class License
{
    public License(DateTime expirationDateTime, string siteApplicationName, IReadOnlyList<LicenseModule> modules)
    {
        ExpirationDateTime = expirationDateTime;
        SiteApplicationName = siteApplicationName;
        Modules = modules;
    }

    /// <summary>
    /// The UTC time after which the licence has expired.
    /// </summary>
    public DateTime ExpirationDateTime { get; }

    /// <summary>
    /// The name of the site application the licence was issued for.
    /// </summary>
    public string SiteApplicationName { get; }

    /// <summary>
    /// The modules the licence covers.
    /// </summary>
    public IReadOnlyList<LicenseModule> Modules { get; }
}

/// <summary>
/// A module covered by a licence.
/// </summary>
public record LicenseModule(string Name);
