/*
 * Manages the message-area notification that reports an expired license.
 * CheckLicenseNotificationAsync reads the license expiration and any active notification with the
 * license-expired definition key, ending that notification when the license is valid again.
 * CreateExpiredLicenseNotificationAsync posts a critical notification carrying the localized
 * expiration date. Both methods rely on the same definition key and static definition, which the
 * watchdog extensions also register as a singleton.
 */
using Microsoft.Extensions.Logging;
using FendaVia.Em2s;
using Lordetro.Em2s.Application.MessageArea;

namespace FendaVia.Em2s.Runtime.License;

internal class LicenseExpirationNotificationManager : ILicenseExpirationNotificationManager
{
    public static readonly MessageAreaNotificationDefinition LicenseExpirationNotificationDefinition = MessageAreaNotificationDefinition.Create(LicenseExpiredMessageDefinitionId, LocalizableString.FromResource(typeof(RuntimeResources), "ExpiredLicenseNotificationMessage"));
    private ILicenseInfoProvider licenseInfoProvider;
    private ITimeService timeService;
    private IMessageAreaService notificationService;
    private ILogger<LicenseExpirationNotificationManager> logger;
    private const string LicenseExpiredMessageDefinitionId = "em2s.license.expired";

    public LicenseExpirationNotificationManager(ILicenseInfoProvider licenseInfoProvider, ITimeService timeService, IMessageAreaService messageAreaService, ILogger<LicenseExpirationNotificationManager> logger)
    {
        this.licenseInfoProvider = licenseInfoProvider;
        this.timeService = timeService;
        this.notificationService = messageAreaService;
        this.logger = logger;
    }

    public async Task<LicenseExpirationNotificationCheckResult> CheckLicenseNotificationAsync(CancellationToken cancellationToken)
    {
        var now = timeService.GetCurrentUtcTime();
        var expirationDate = licenseInfoProvider.License.ExpirationDateTime;

        var query = new SystemMessageAreaNotificationQuery
        {
            DefinitionKeys = new[] { LicenseExpiredMessageDefinitionId }, Time = now
        };

        logger.LogInformation("Retrieving existing expiration notification");
        // Only the first notification returned is considered; further matches are ignored.
        var notification = (await notificationService.GetNotificationsAsync(query, cancellationToken)).FirstOrDefault();

        // A negative remaining span means expired; the result then reports whether a notification
        // already exists, so the watchdog does not create a second one.
        if (expirationDate - now < TimeSpan.Zero)
        {
            logger.LogInformation("License is expired");
            return new LicenseExpirationNotificationCheckResult(expirationDate, notification is not null);
        }

        if (notification == null)
        {
            logger.LogInformation("None expiration notification found");
            return new LicenseExpirationNotificationCheckResult(expirationDate, false);
        }

        logger.LogInformation("License no more expired; Deleting expiration notification");
        // The notification is not removed but given an end date of now, which closes it from that
        // moment.
        var updatedNotification = SystemMessageAreaNotificationBuilder.Create(notification).WithEndDate(now).Build();
        await notificationService.UpdateNotificationAsync(updatedNotification, cancellationToken);
        return new LicenseExpirationNotificationCheckResult(expirationDate, false);
    }
    public async Task CreateExpiredLicenseNotificationAsync(DateTime expirationDate, CancellationToken cancellationToken)
    {
        logger.LogInformation("Sending License expiration notification");

        // The date part of the UTC expiration is shifted into the time service's zone and
        // formatted as a short date for the message parameter.
        var parameter = TimeZoneHelper.ConvertTimeFromUtcToLocal(expirationDate.Date, timeService.TimeZone).ToShortDateString();

        var notification = SystemMessageAreaNotification.Create(
            Guid.NewGuid(),
            LicenseExpirationNotificationDefinition,
            NotificationSeverity.Critical,
            GetNotificationExpirationEndTime(expirationDate, timeService.TimeZone),
            new object[] { parameter });

        await notificationService.CreateNotificationAsync(notification, cancellationToken);
    }

    internal static DateTime GetNotificationExpirationEndTime(DateTime licenseExpirationTime, TimeZoneInfo timeZoneInfo)
    {
        // Moves the expiration to the same month and day in year 2099, then snaps to local
        // midnight of that day and converts it back to UTC, so the notification stays active until
        // that far-off local date begins.
        var expirationTimeLocalized = licenseExpirationTime.AddYears(2099 - licenseExpirationTime.Year);
        var expirationTimeLocalDate = TimeZoneHelper.ConvertTimeFromUtcToLocal(expirationTimeLocalized, timeZoneInfo).Date;
        var expirationTimeUtcDate = TimeZoneHelper.ConvertTimeToUtcWithDaylightSavings(expirationTimeLocalDate, timeZoneInfo, true);

        return expirationTimeUtcDate;
    }
}
