namespace Lordetro.Em2s.Application.Monitoring.Acquisition;

public record AcquisitionCriteriaModel
{
    /// <summary>
    /// The node of the workspace hierarchy whose series are listed.
    /// </summary>
    public Guid HierarchyNodeId { get; init; }
}

public record AcquisitionExportCriteriaModel : AcquisitionCriteriaModel
{
    public AcquisitionExportFormat Format { get; init; }

    /// <summary>
    /// Null, like an empty list, keeps every row.
    /// </summary>
    public AcquisitionExportFilterModel? Filters { get; init; }
}

public enum AcquisitionExportFormat
{
    Xlsx,
    Csv,
}
