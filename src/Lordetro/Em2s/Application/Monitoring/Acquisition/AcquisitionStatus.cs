using FendaVia.Em2s;

namespace Lordetro.Em2s.Application.Monitoring.Acquisition;

/// <summary>
/// The state of a data connector, read from its fault series.
/// </summary>
public enum AcquisitionStatus
{
    [LocalizableEnumMemberDisplayName(typeof(AcquisitionResources), "AcquisitionStatusUnknown")]
    Unknown,

    [LocalizableEnumMemberDisplayName(typeof(AcquisitionResources), "AcquisitionStatusOK")]
    OK,

    [LocalizableEnumMemberDisplayName(typeof(AcquisitionResources), "AcquisitionStatusWarning")]
    Warning,
}
