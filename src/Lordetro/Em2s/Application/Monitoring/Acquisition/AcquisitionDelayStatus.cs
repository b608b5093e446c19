using FendaVia.Em2s;

namespace Lordetro.Em2s.Application.Monitoring.Acquisition;

/// <summary>
/// The time since a series' last sample against the thresholds of
/// <c>Em2s:AcquisitionOptions:DurationSinceLastAcquisition</c>; Unknown for a series with no sample.
/// </summary>
public enum AcquisitionDelayStatus
{
    [LocalizableEnumMemberDisplayName(typeof(AcquisitionResources), "AcquisitionDelayStatusUnknown")]
    Unknown,

    [LocalizableEnumMemberDisplayName(typeof(AcquisitionResources), "AcquisitionDelayStatusOK")]
    OK,

    [LocalizableEnumMemberDisplayName(typeof(AcquisitionResources), "AcquisitionDelayStatusWarning")]
    Warning,

    [LocalizableEnumMemberDisplayName(typeof(AcquisitionResources), "AcquisitionDelayStatusError")]
    Error,
}
