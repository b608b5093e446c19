using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Extensions.Options;

namespace FendaVia.Em2s.Licensing.StandardLicensing;

/// <summary>
/// Reads licence keys of the form "{payload}.{signature}", both parts in base64. The payload is a
/// UTF-8 JSON document, for example
/// {"expiration": "2030-12-31T00:00:00Z", "siteApplicationName": "Site", "modules": ["Hydraulics"]};
/// the signature is an ECDSA signature with SHA-256 of the payload bytes, checked against the
/// validation key (base64 of an EC P-256 SubjectPublicKeyInfo).
/// </summary>
public class StandardLicensingLicenseProvider : ILicenseProvider
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
    private readonly string validationKey;
    private readonly ITimeService timeService;
    private readonly StandardLicensingProviderOptions options;

    public StandardLicensingLicenseProvider(string validationKey, ITimeService timeService, IOptions<StandardLicensingProviderOptions> options)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(validationKey, nameof(validationKey));
        ValidationHelper.IsNotNull(timeService, nameof(timeService));
        ValidationHelper.IsNotNull(options, nameof(options));

        this.validationKey = validationKey;
        this.timeService = timeService;
        this.options = options.Value;
    }

    public string Name => nameof(StandardLicensingLicenseProvider);

    public License Get(string key)
    {
        var parts = key.Split('.');
        if (parts.Length != 2)
        {
            throw new InvalidLicenseKeyException("The license key is not of the form payload.signature");
        }

        byte[] payload;
        byte[] signature;
        try
        {
            payload = Convert.FromBase64String(parts[0]);
            signature = Convert.FromBase64String(parts[1]);
        }
        catch (FormatException)
        {
            throw new InvalidLicenseKeyException("The license key is not valid base64");
        }

        // A validation key that cannot be imported is a setup error, not a bad licence key, so its
        // exception is left to propagate.
        using var ecdsa = ECDsa.Create();
        ecdsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(validationKey), out _);

        if (!ecdsa.VerifyData(payload, signature, HashAlgorithmName.SHA256, options.SignatureFormat))
        {
            throw new InvalidLicenseKeyException("The license key signature does not verify");
        }

        LicenseDocument? document;
        try
        {
            document = JsonSerializer.Deserialize<LicenseDocument>(payload, JsonOptions);
        }
        catch (JsonException)
        {
            document = null;
        }

        if (document?.Expiration is null ||
            string.IsNullOrWhiteSpace(document.SiteApplicationName) ||
            document.Modules is null ||
            document.Modules.Any(string.IsNullOrWhiteSpace))
        {
            throw new InvalidLicenseKeyException("The license document is malformed or incomplete");
        }

        return new License(document.Expiration.Value.UtcDateTime,
                           document.SiteApplicationName,
                           document.Modules.Select(name => new LicenseModule(name)).ToList());
    }

    public LicenseValidationStatus Validate(License license)
    {
        return timeService.GetCurrentUtcTime() > license.ExpirationDateTime
                   ? LicenseValidationStatus.Expired
                   : LicenseValidationStatus.Valid;
    }

    private sealed record LicenseDocument(DateTimeOffset? Expiration, string? SiteApplicationName, string[]? Modules);
}
