/*
 * Runs the runtime's license check from the provider's Status. An unchecked or expired license is
 * only logged, while a site-code mismatch or an invalid key throws. When the status is anything
 * but Unchecked and module checking is enabled in the options, every module not flagged to skip
 * the check must be listed by name in the license, or one exception names all the missing modules.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using FendaVia.Em2s.Licensing;
using FendaVia.Em2s.Runtime.Configuration;

namespace FendaVia.Em2s.Runtime.License;

public static class LicenseCheckExtensions
{
    /// <summary>
    /// Validity runs first because it throws for a mismatched or invalid license before modules are
    /// looked at. An expired license returns normally, so it still goes on to the module check.
    /// </summary>
    internal static void CheckLicense(this ILicenseInfoProvider licenseInfoProvider,
                                      ILogger logger,
                                      IModuleService moduleService,
                                      Em2sRuntimeOptions options)
    {
        // verify license
        licenseInfoProvider.CheckValidity(logger);

        // An Unchecked status skips the module check too, even when ModulesCheckEnabled is true.
        if (licenseInfoProvider.Status != LicenseStatus.Unchecked &&
            options.LicenseCheckOptions.ModulesCheckEnabled)
            licenseInfoProvider.CheckModules(moduleService);
    }

    private static void CheckModules(this ILicenseInfoProvider licenseInfoProvider,
                                     IModuleService moduleService)
    {
        // Modules flagged with IgnoreLicenseCheck never count as unlicensed.
        var modules = moduleService.GetModules()
                                   .Where(m => !m.IgnoreLicenseCheck)
                                   .ToList();

        // Names match by ordinal comparison that ignores case, so a module "Reports" is covered by
        // a license entry "REPORTS".
        var unlicensedModules = modules.Where(module => !licenseInfoProvider.License.Modules.Any(m => m.Name.Equals(
                                                                                                      module.Name,
                                                                                                      StringComparison
                                                                                                         .OrdinalIgnoreCase)))
                                       .ToArray();

        if (unlicensedModules.Any())
        {
            // Every missing name goes into a single exception rather than only the first one
            // found.
            throw new ModuleNotFoundInLicenseException(unlicensedModules.Select(module => module.Name)
                                                                        .ToArray());
        }
    }

    /// <summary>
    /// Statuses are tested one by one, and any status not handled below falls through to the
    /// "valid" log.
    /// </summary>
    private static void CheckValidity(this ILicenseInfoProvider licenseInfoProvider, ILogger logger)
    {
        if (licenseInfoProvider.Status == LicenseStatus.Unchecked)
        {
            logger.LogInformation("License check not enabled. Skipped license verification");
            return;
        }

        if (licenseInfoProvider.Status == LicenseStatus.SiteCodeMismatch)
        {
            throw new LicenseException(
                                       "The site application name in the license does not match with current application name");
        }

        if (licenseInfoProvider.Status == LicenseStatus.InvalidLicenseKey)
        {
            throw new InvalidLicenseKeyException("The license key is invalid");
        }

        if (licenseInfoProvider.Status == LicenseStatus.LicenseExpired)
        {
            logger.LogWarning(
                              $"The license key has expired at : {licenseInfoProvider.License.ExpirationDateTime}. Some features might not be available");
            return;
        }

        logger.LogInformation("The license is valid");
    }
}
