namespace FendaVia.Em2s.Runtime;

/// <summary>
/// The outcome of the licence check. The second names are aliases read by the start-up check.
/// </summary>
public enum LicenseStatus
{
    NotChecked,
    Checked,
    Expired,
    Invalid,
    InvalidApplicationName,

    Unchecked = NotChecked,
    SiteCodeMismatch = InvalidApplicationName,
    InvalidLicenseKey = Invalid,
    LicenseExpired = Expired
}
