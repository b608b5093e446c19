namespace Lordetro.Em2s.Application.Monitoring.Acquisition;

/// <summary>
/// The acquisition table of a workspace node: one row per series under it that a data connector
/// acquires.
/// </summary>
public interface IAcquisitionService
{
    Task<IEnumerable<AcquisitionModel>> GetAcquisitionsAsync(AcquisitionCriteriaModel criteria, CancellationToken cancellationToken);

    /// <summary>
    /// Writes the rows matching the filters to the stream and returns the file name to give it.
    /// </summary>
    Task<string> ExportAcquisitionsAsync(Stream stream, AcquisitionExportCriteriaModel criteria, CancellationToken cancellationToken);
}
