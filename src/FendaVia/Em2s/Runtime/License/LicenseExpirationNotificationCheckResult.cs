namespace FendaVia.Em2s.Runtime.License;

/// <summary>
/// The licence expiry date and whether the expired notice is already posted.
/// </summary>
internal record LicenseExpirationNotificationCheckResult(DateTime ExpirationDate, bool NotificationAlreadyCreated);
