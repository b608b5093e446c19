namespace FendaVia.Em2s.Licensing;

/// <summary>
/// A licence key together with the name of the provider that reads it.
/// </summary>
public class LicenseKey
{
    public LicenseKey(string key, string providerName)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(key, nameof(key));
        ValidationHelper.IsNotNullOrWhiteSpace(providerName, nameof(providerName));

        Key = key;
        ProviderName = providerName;
    }

    public string Key { get; }

    public string ProviderName { get; }
}
