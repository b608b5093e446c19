/*
 * Starts or builds the whole program with a licence provider whose expiry the test chooses, and
 * watches the licence expiration notice in the message area. One test lets the licence run out
 * seconds after start and polls the message service until the notice appears. Another stores a
 * stale notice, then runs the expiration manager by hand with a renewed licence. A third starts in
 * maintenance and waits for the watchdog's task to end. The notice table is emptied before each
 * test, and the Database collection keeps these tests from running in parallel with the other
 * tests in that collection.
 */
using Em2s.Tests.Runtime;
using FendaVia.Em2s;
using FendaVia.Em2s.Licensing;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.Runtime.Configuration;
using FendaVia.Em2s.Runtime.License;
using Lordetro.Em2s.Application.MessageArea;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using LicenseDocument = FendaVia.Em2s.Licensing.License;

namespace Em2s.Tests.MessageArea;

/// <summary>
/// The licence expiry watchdog of the running program, behind the licence check: the licence comes
/// from a validator written here.
/// </summary>
[Collection("Database")]
public class LicenseExpirationNoticeTests
{
    /// <summary>
    /// The definition the expiration manager posts under. Every query here filters on its key, so
    /// other notices are ignored.
    /// </summary>
    private static readonly MessageAreaNotificationDefinition Definition = LicenseExpirationNotificationManager.LicenseExpirationNotificationDefinition;

    public LicenseExpirationNoticeTests()
    {
        TestDatabase.Reset("message_area_system_notification");
    }

    [Fact]
    public async Task ExpiringLicencePostsTheCriticalNotice()
    {
        // The licence runs out two seconds after start, so the watchdog should find it expired
        // soon after the runtime is up.
        await using var app = await RuntimeHostTests.StartAsync(["--Em2s:Mode=Minimal"], runtime => UseLicence(runtime, DateTime.UtcNow.AddSeconds(2)));
        var service = app.Services.GetRequiredService<IMessageAreaService>();
        IReadOnlyCollection<SystemMessageAreaNotification> notices = [];

        // Polls up to 100 times at 100 ms, about ten seconds in all, and stops at the first
        // non-empty result.
        for (var i = 0; i < 100 && notices.Count == 0; i++)
        {
            await Task.Delay(100);
            notices = await service.GetNotificationsAsync(Query());
        }

        var notice = Assert.Single(notices);
        // A critical notice must not take the runtime out of the Operational state.
        Assert.Equal((NotificationSeverity.Critical, 2099), (notice.Severity, notice.EndDate.Year));
        Assert.Equal(RuntimeStatus.Operational, RuntimeHostTests.Runtime(app).Status);
    }

    [Fact]
    public async Task RenewedLicenceEndsTheStaleNotice()
    {
        // The app is built but not started, and the renewed licence still has a year to run.
        await using var app = Program.CreateApplication(["--Em2s:Mode=Minimal"], runtime => UseLicence(runtime, DateTime.UtcNow.AddYears(1)));
        var service = app.Services.GetRequiredService<IMessageAreaService>();
        // A critical licence notice left from before, still running until far in the future, which
        // the renewed licence should end.
        await service.CreateNotificationAsync(SystemMessageAreaNotification.Create(Guid.NewGuid(), Definition, NotificationSeverity.Critical, new DateTime(2099, 1, 1), ["1/1/2025"]));
        // The runtime's start check reads the licence first.
        Assert.Equal(LicenseStatus.Checked, app.Services.GetRequiredService<ILicenseInfoProvider>().Status);
        await using var scope = app.Services.CreateAsyncScope();

        // The manager is run directly instead of waiting for the watchdog. Its scope is declared
        // after app, so it is disposed first.
        var check = await scope.ServiceProvider.GetRequiredService<ILicenseExpirationNotificationManager>().CheckLicenseNotificationAsync(default);

        Assert.False(check.NotificationAlreadyCreated);
        // A query at the current time finds nothing, so the stale notice no longer counts as
        // active.
        Assert.Empty(await service.GetNotificationsAsync(Query()));
    }

    [Fact]
    public async Task DisabledLicenceCheckEndsTheWatchdogAtOnce()
    {
        // In maintenance the runtime never runs, so only the disabled check lets the watchdog end.
        await using var app = await RuntimeHostTests.StartAsync(["--Em2s:EnableMaintenanceState=true"], _ => { });
        var watchdog = app.Services.GetServices<IHostedService>().OfType<LicenseExpirationWatchDog>().Single();

        // WaitAsync throws TimeoutException if the watchdog task is still running after five
        // seconds, which fails the test.
        await watchdog.ExecuteTask!.WaitAsync(TimeSpan.FromSeconds(5));
    }

    /// <summary>
    /// Time is the present, so only notices active now are returned.
    /// </summary>
    private static SystemMessageAreaNotificationQuery Query() => new() { DefinitionKeys = [Definition.Key], Time = DateTime.UtcNow };

    /// <summary>
    /// Registers a licence provider after the runtime's own services. It uses the host's site name,
    /// so the site check passes, and a validator that reports the licence with the given expiry as
    /// Valid.
    /// </summary>
    private static void UseLicence(Em2sRuntimeOptions runtime, DateTime expiration)
    {
        runtime.PostConfigureServices(services => services.AddSingleton<ILicenseInfoProvider>(provider =>
        {
            var site = provider.GetRequiredService<SiteApplication>().Name;

            return new LicenseInfoProvider(runtime, new LicenseOptions { Key = "key" }, site, provider.GetRequiredService<ITimeService>(),
                                           licenseCheckEnabled: true, new Validator(new LicenseDocument(expiration, site, [])));
        }));
    }

    /// <summary>
    /// Hands out the same licence for every key and calls every licence Valid, so only its
    /// expiration drives the notices.
    /// </summary>
    private sealed class Validator(LicenseDocument license) : ILicenseValidator
    {
        public LicenseDocument Get(LicenseKey licenseKey) => license;

        public LicenseValidationStatus Validate(LicenseDocument license) => LicenseValidationStatus.Valid;
    }
}
