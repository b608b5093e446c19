/*
 * Runs the start-up licence check of LicenseInfoProvider directly, with a fixed clock, a fresh
 * runtime options object and a module list built in the test. Each test turns the check on or off
 * through the options, then calls Check, which builds the provider and runs CheckLicense with a
 * null logger. A test passes when the expected exception type is thrown, or when nothing is thrown
 * in the cases that must only warn or skip the check.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Licensing;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.Runtime.Configuration;
using FendaVia.Em2s.Runtime.License;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using LicenseDocument = FendaVia.Em2s.Licensing.License;

namespace Em2s.Tests.License;

/// <summary>
/// The licence check the runtime runs first at start, with a validator written here in place of
/// the signed-key one (except for the invalid key).
/// </summary>
public class LicenseCheckTests
{
    private const string SiteName = "Site";
    /// <summary>
    /// Fixed instant given to FixedTimeService. Licences built here expire relative to it: a day
    /// before for the expired case and a year after for valid ones.
    /// </summary>
    private static readonly DateTime Now = new(2025, 6, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// xUnit builds a new instance for each test, so each test starts from fresh runtime options
    /// and no test sees the switches another one set.
    /// </summary>
    private readonly Em2sRuntimeOptions options = new(new ServiceCollection(), new ConfigurationBuilder().Build());

    [Fact]
    public void NoKeyStopsTheStart()
    {
        options.EnableLicenseCheck();

        // With the check enabled, a null key is refused before any validator is needed.
        Assert.Throws<LicenseException>(() => Check(key: null, validator: null));
    }

    [Fact]
    public void KeyThatIsNotASignedLicenceStopsTheStart()
    {
        options.EnableLicenseCheck();

        // No validator given: the provider builds the standard one with the default validation key.
        Assert.Throws<InvalidLicenseKeyException>(() => Check("not a licence", validator: null));
    }

    [Fact]
    public void LicenceForAnotherSiteStopsTheStart()
    {
        options.EnableLicenseCheck();

        // Valid reports a Valid status, so only the site name, which differs from SiteName, can
        // stop the start.
        Assert.Throws<LicenseException>(() => Check("key", Valid("OtherSite")));
    }

    [Fact]
    public void ExpiredLicenceOnlyWarns()
    {
        options.EnableLicenseCheck();

        // The test passes when nothing is thrown: an Expired status with the right site lets the
        // start go on.
        Check("key", new StubValidator(Licence(SiteName, Now.AddDays(-1)), LicenseValidationStatus.Expired));
    }

    [Fact]
    public void ModuleMissingFromTheLicenceStopsTheStart()
    {
        options.EnableLicenseCheck(checkModules: true);
        // Worked case: HYDRAULICS matches the licensed Hydraulics despite the letter case, and
        // Tools is skipped because it ignores the licence check. That leaves only Billing missing,
        // which the message asserts below check.
        var modules = new FakeModuleService(("HYDRAULICS", false), ("Billing", false), ("Tools", true));

        var exception = Assert.Throws<ModuleNotFoundInLicenseException>(() => Check("key", Valid(SiteName, "Hydraulics"), modules));

        Assert.Contains("Billing", exception.Message);
        Assert.DoesNotContain("HYDRAULICS", exception.Message);
        Assert.DoesNotContain("Tools", exception.Message);
    }

    [Fact]
    public void DisabledCheckLetsTheStartGoOn()
    {
        // EnableLicenseCheck is not called, so the null key and the unlicensed Billing module
        // below must not throw, even with the modules switch on.
        options.LicenseCheckOptions.ModulesCheckEnabled = true;

        Check(key: null, validator: null, new FakeModuleService(("Billing", false)));
    }

    /// <summary>
    /// Builds the provider as the runtime would and runs its check. A null validator leaves the
    /// provider to build its own, and a null module service becomes an empty module list.
    /// </summary>
    private void Check(string? key, ILicenseValidator? validator, IModuleService? moduleService = null)
    {
        // Mirrors the public constructor, which reads the switch from the runtime options.
        var provider = new LicenseInfoProvider(options, new LicenseOptions { Key = key! }, SiteName, new FixedTimeService(Now),
                                               options.LicenseCheckOptions.LicenseCheckEnabled, validator);

        provider.CheckLicense(NullLogger.Instance, moduleService ?? new FakeModuleService(), options);
    }

    /// <summary>
    /// Licence for the given site and modules that expires a year after Now and is reported Valid.
    /// </summary>
    private static StubValidator Valid(string siteName, params string[] modules) =>
        new(Licence(siteName, Now.AddYears(1), modules), LicenseValidationStatus.Valid);

    private static LicenseDocument Licence(string siteName, DateTime expiration, params string[] modules) =>
        new(expiration, siteName, modules.Select(name => new LicenseModule(name)).ToList());

    /// <summary>
    /// Returns the given licence for any key and the given status for any licence, so the key text
    /// plays no part.
    /// </summary>
    private sealed class StubValidator(LicenseDocument license, LicenseValidationStatus status) : ILicenseValidator
    {
        public LicenseDocument Get(LicenseKey licenseKey) => license;

        public LicenseValidationStatus Validate(LicenseDocument license) => status;
    }

    /// <summary>
    /// Each tuple becomes one ModuleDescription, with its name and its flag for opting out of the
    /// licence check.
    /// </summary>
    private sealed class FakeModuleService(params (string Name, bool IgnoreLicenseCheck)[] modules) : IModuleService
    {
        public IEnumerable<ModuleDescription> GetModules() =>
            modules.Select(m => new ModuleDescription(m.Name, m.IgnoreLicenseCheck));
    }
}
