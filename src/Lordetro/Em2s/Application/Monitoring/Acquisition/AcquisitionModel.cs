namespace Lordetro.Em2s.Application.Monitoring.Acquisition;

/// <summary>
/// One row of the acquisition table: an acquired series and the entity holding it.
/// </summary>
/// <param name="EntityType">The full name of the entity's type.</param>
/// <param name="Source">The name of the data connector.</param>
/// <param name="Quantity">The name of the series' quantity; empty when it has none.</param>
/// <param name="EquipmentBatteryLevel">The last value of the entity's series tagged "BatteryLevel".</param>
/// <param name="EquipmentFailureStatus">OK when the entity's series tagged "Failure" last gave 0, Warning for another value.</param>
/// <param name="EquipmentFailure">The last value of the entity's series tagged "Failure".</param>
public record AcquisitionModel(
    Guid EntityId,
    string EntityName,
    string EntityType,
    string EntityTypeDisplayName,
    string TimeSeriesName,
    AcquisitionStatus AcquisitionStatus,
    string AcquisitionStatusDisplay,
    string Source,
    AcquisitionDelayStatus AcquisitionDelayStatus,
    TimeSpan? DurationSinceLastValue,
    DateTime? LastDataSampleTime,
    string Quantity,
    string TimeSeriesFullName,
    double? EquipmentBatteryLevel,
    AcquisitionStatus EquipmentFailureStatus,
    double? EquipmentFailure);
