/*
 * Background service that waits for the runtime to settle, asks the notification manager whether
 * an expiration notice already exists, sleeps until the license expiration time and then creates
 * the notice. Each manager use gets its own async scope because the manager is registered as
 * transient. Any exception, including cancellation during a delay, is logged and ends the service.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using FendaVia.Em2s;

namespace FendaVia.Em2s.Runtime.License;

internal class LicenseExpirationWatchDog : BackgroundService
{
    private static readonly TimeSpan ExpirationCheckDelay = TimeSpan.FromMinutes(10);
    /// <summary>
    /// Statuses that end the start-up polling loop; reaching Faulted also ends it, after which the
    /// service exits without watching.
    /// </summary>
    private static readonly HashSet<RuntimeStatus> ExpectedRuntimeStatus = new() { RuntimeStatus.Initialized, RuntimeStatus.Stopped, RuntimeStatus.Faulted };
    private IEm2sRuntime em2sRuntime;
    private ITimeService timeService;
    private ILicenseInfoProvider licenseInfoProvider;
    private IServiceProvider serviceProvider;
    private ILogger<LicenseExpirationWatchDog> logger;

    public LicenseExpirationWatchDog(IEm2sRuntime em2sRuntime, ITimeService timeService, ILicenseInfoProvider licenseInfoProvider, IServiceProvider serviceProvider, ILogger<LicenseExpirationWatchDog> logger)
    {
        this.em2sRuntime = em2sRuntime;
        this.timeService = timeService;
        this.licenseInfoProvider = licenseInfoProvider;
        this.serviceProvider = serviceProvider;
        this.logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        try
        {
            // When license checking is disabled the provider reports NotChecked and there is no
            // expiration to watch.
            if (licenseInfoProvider.Status == LicenseStatus.NotChecked)
            {
                return; // License check is disabled
            }

            logger.LogInformation("Waiting for runtime to start");
            while (!ExpectedRuntimeStatus.Contains(em2sRuntime.Status))
            {
                await Task.Delay(500, stoppingToken);
            }

            if (em2sRuntime.Status == RuntimeStatus.Faulted)
            {
                logger.LogInformation("Do not start license expiration watchdog because runtime is faulted");
                return;
            }

            var expirationDate = DateTime.MaxValue;

            await using (var serviceScope = serviceProvider.CreateAsyncScope())
            {
                var notificationManager = serviceScope.ServiceProvider.GetRequiredService<ILicenseExpirationNotificationManager>();
                var notificationCheck = await notificationManager.CheckLicenseNotificationAsync(stoppingToken);

                // An existing notification means the expiration was already reported, so nothing
                // is left to do.
                if (notificationCheck.NotificationAlreadyCreated)
                {
                    return;
                }

                expirationDate = notificationCheck.ExpirationDate;
            }
            
            logger.LogInformation("Wait for License to expire the {ExpirationDate}", expirationDate.ToShortDateString());

            // If the license is already expired this is negative, the loop is skipped and the
            // notification is created at once.
            var expirationThresholdDelay = expirationDate - timeService.GetCurrentUtcTime();

            while (expirationThresholdDelay >= TimeSpan.Zero)
            {
                // Sleeps at most ten minutes per pass and re-reads the time service after each
                // pass, so changes to its current time are picked up: with 25 minutes left it
                // waits 10, 10, then 5 minutes.
                expirationThresholdDelay = expirationThresholdDelay > ExpirationCheckDelay ? ExpirationCheckDelay : expirationThresholdDelay;
                await Task.Delay(expirationThresholdDelay, stoppingToken);
                expirationThresholdDelay = expirationDate - timeService.GetCurrentUtcTime();
            }

            logger.LogWarning("License is expired");

            await using (var serviceScope = serviceProvider.CreateAsyncScope())
            {
                var notificationManager = serviceScope.ServiceProvider.GetRequiredService<ILicenseExpirationNotificationManager>();
                await notificationManager.CreateExpiredLicenseNotificationAsync(expirationDate, stoppingToken);
            }

        }
        catch (Exception e)
        {
            logger.LogError(e.Message);
        }
    }
}
