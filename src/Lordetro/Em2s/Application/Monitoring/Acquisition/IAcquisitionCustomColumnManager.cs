using FendaVia.Em2s;

namespace Lordetro.Em2s.Application.Monitoring.Acquisition;

/// <summary>
/// The columns of a row that describe the equipment rather than the series.
/// </summary>
public interface IAcquisitionCustomColumnManager
{
    Task<AcquisitionCustomColumnValues> GetColumnValuesAsync(EntityBase entity, DateTime now, CancellationToken cancellationToken);
}

public record AcquisitionCustomColumnValues(double? EquipmentBatteryLevel, AcquisitionStatus EquipmentFailureStatus, double? EquipmentFailure);
