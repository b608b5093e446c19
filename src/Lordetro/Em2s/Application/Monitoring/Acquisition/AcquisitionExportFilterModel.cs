namespace Lordetro.Em2s.Application.Monitoring.Acquisition;

/// <summary>
/// A row is exported when it matches one value of each list that has values; a null or empty list
/// keeps every row.
/// </summary>
public record AcquisitionExportFilterModel
{
    public IReadOnlyCollection<AcquisitionFilterModel<AcquisitionStatus>>? StatusFilters { get; init; }

    public IReadOnlyCollection<AcquisitionFilterModel<AcquisitionDelayStatus>>? DelayFilters { get; init; }

    public IReadOnlyCollection<AcquisitionFilterModel<string>>? QuantityFilters { get; init; }

    /// <summary>
    /// Entity type names (<see cref="AcquisitionModel.EntityType"/>); an empty name matches every type.
    /// </summary>
    public IReadOnlyCollection<AcquisitionFilterModel<string?>>? TypeFilters { get; init; }
}

public record AcquisitionFilterModel<T>(T FilterValue);
