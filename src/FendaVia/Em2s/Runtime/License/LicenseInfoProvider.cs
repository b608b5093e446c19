/*
 * Determines and caches the license status. The first read of Status validates the configured key
 * through an injected validator or a default one built from the runtime's validation key, stores
 * the parsed License and maps the validation outcome to a LicenseStatus; later reads reuse the
 * cached status. Disabling the license check yields NotChecked without touching the key.
 */
using Microsoft.Extensions.Options;
using FendaVia.Em2s.Licensing;
using FendaVia.Em2s.Licensing.StandardLicensing;
using FendaVia.Em2s.Runtime.Configuration;

namespace FendaVia.Em2s.Runtime.License;

internal class LicenseInfoProvider : ILicenseInfoProvider
{
    private readonly bool licenseCheckEnabled;
    private readonly string applicationName;
    private readonly ITimeService timeService;
    private readonly LicenseOptions licenseOptions;
    private readonly Em2sRuntimeOptions runtimeOptions;
    private readonly ILicenseValidator? licenseValidator;
    /// <summary>
    /// Null until Status first completes; afterwards holds the cached result.
    /// </summary>
    private LicenseStatus? licenseStatus;

    /// <summary>
    /// Used by dependency injection: the application name comes from the site and no validator is
    /// injected, so Status builds the default one.
    /// </summary>
    public LicenseInfoProvider(Em2sRuntimeOptions runtimeOptions, IOptions<LicenseOptions> licenseOptions, SiteApplication site, ITimeService timeService)
        : this(runtimeOptions, licenseOptions.Value, site.Name, timeService, runtimeOptions.LicenseCheckOptions.LicenseCheckEnabled, (ILicenseValidator?)null)
    {
    }

    internal LicenseInfoProvider(Em2sRuntimeOptions runtimeOptions, LicenseOptions licenseOptions, string applicationName, ITimeService timeService, bool licenseCheckEnabled, ILicenseValidator? licenseValidator)
    {
        this.timeService = timeService;
        this.runtimeOptions = runtimeOptions;
        this.licenseCheckEnabled = licenseCheckEnabled;
        this.applicationName = applicationName;
        this.licenseOptions = licenseOptions;
        this.licenseValidator = licenseValidator;
    }

    public Licensing.License License
    {
        get; private set;
    }

    public LicenseStatus Status
    {
        get
        {
            if (licenseStatus.HasValue)
            {
                // A cached Checked status is re-evaluated against the current time and turns into
                // Expired once the expiration passes; Expired is then cached and never reverts.
                if (licenseStatus.Value == LicenseStatus.Checked && timeService.GetCurrentUtcTime() > License.ExpirationDateTime)
                {
                    licenseStatus = LicenseStatus.Expired;
                    return licenseStatus.Value;
                }
                else
                {
                    return licenseStatus.Value;
                }
            }

            if (licenseCheckEnabled)
            {
                if (string.IsNullOrWhiteSpace(licenseOptions.Key))
                {
                    // Thrown before anything is cached, so every read of Status throws again while
                    // the key stays empty.
                    throw new LicenseException("No license key has been specified in the application configuration file");
                }

                var validator = licenseValidator ?? new LicenseValidator(new StandardLicensingLicenseProvider(runtimeOptions.LicenseCheckOptions.ValidationKey, timeService, Options.Create(new StandardLicensingProviderOptions())));

                try
                {
                    License = validator.Get(new LicenseKey(licenseOptions.Key, "StandardLicensingLicenseProvider"));
                    LicenseValidationStatus validationStatus = validator.Validate(License);
                    licenseStatus = ConvertToLicenseStatus(validationStatus);
                }
                catch (InvalidLicenseKeyException)
                {
                    // An unparsable key maps to Invalid; License then keeps whatever value it
                    // held, null on a first read.
                    licenseStatus = ConvertToLicenseStatus(LicenseValidationStatus.LicenseKeyIsInvalid);
                }
            }
            else
            {
                licenseStatus = LicenseStatus.NotChecked;
            }

            return licenseStatus.Value;
        }
    }

    private LicenseStatus ConvertToLicenseStatus(LicenseValidationStatus validationStatus)
    {
        // Valid and Expired outcomes are first checked against the application name, so a license
        // for another site reports InvalidApplicationName instead; any unmapped outcome throws.
        return validationStatus switch
        {
            LicenseValidationStatus.Valid when !ApplicationNameIsCorrect() => LicenseStatus.InvalidApplicationName,
            LicenseValidationStatus.Valid => LicenseStatus.Checked,
            LicenseValidationStatus.LicenseKeyIsInvalid => LicenseStatus.Invalid,
            LicenseValidationStatus.Expired when !ApplicationNameIsCorrect() => LicenseStatus.InvalidApplicationName,
            LicenseValidationStatus.Expired => LicenseStatus.Expired,
            _ => throw new ArgumentOutOfRangeException($"The status {validationStatus} is not known")
        };
    }

    private bool ApplicationNameIsCorrect()
    {
        // Compared ignoring case; only reached for Valid or Expired outcomes, after License has
        // been set by a successful Get.
        return License.SiteApplicationName.Equals(applicationName, StringComparison.OrdinalIgnoreCase);
    }
}
