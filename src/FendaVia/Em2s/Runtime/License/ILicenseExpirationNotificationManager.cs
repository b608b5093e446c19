namespace FendaVia.Em2s.Runtime.License;

/// <summary>
/// Manager in charge of checking license expiration notification.
/// </summary>
internal interface ILicenseExpirationNotificationManager
{
    /// <summary>
    /// Check license configuration to create or delete expired license notification.
    /// </summary>
    Task<LicenseExpirationNotificationCheckResult> CheckLicenseNotificationAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Creates the expired licence notification for the given expiration date.
    /// </summary>
    Task CreateExpiredLicenseNotificationAsync(DateTime expirationDate, CancellationToken cancellationToken);
}
