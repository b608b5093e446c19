/*
 * Computes an entity's battery level and equipment failure columns from the scalar series that are
 * direct children of the entity's node in the workspace hierarchy. For each tag it takes the first
 * child series that carries it and reads that series' sample at the given time. A missing series
 * or sample, or a missing or invalid value, gives null.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.Application.Hierarchy;
using Lordetro.Em2s.Application.Monitoring.Acquisition;

namespace Lordetro.Em2s.Application.Foundation.Monitoring.Acquisition;

/// <summary>
/// Reads the equipment columns from the series shown under the entity in the workspace hierarchy
/// (held or attached) that carry the tags <see cref="BatteryLevelTag"/> and <see cref="FailureTag"/>.
/// </summary>
internal class AcquisitionCustomColumnManager : IAcquisitionCustomColumnManager
{
    internal const string BatteryLevelTag = "BatteryLevel";
    internal const string FailureTag = "Failure";

    private readonly IHierarchyService hierarchyService;

    public AcquisitionCustomColumnManager(IHierarchyService hierarchyService)
    {
        this.hierarchyService = hierarchyService;
    }

    /// <summary>
    /// A failure value of 0 gives the failure status OK, another value Warning, none Unknown.
    /// </summary>
    public async Task<AcquisitionCustomColumnValues> GetColumnValuesAsync(EntityBase entity, DateTime now, CancellationToken cancellationToken)
    {
        ValidationHelper.IsNotNull(entity, nameof(entity));

        var workspace = hierarchyService.GetDefinition(DefaultHierarchyDefinitions.WorkspaceHierarchy);
        // An entity that is not found in the workspace hierarchy gives an empty list, so both
        // values come out null and the failure status is Unknown.
        var series = hierarchyService.GetNode(workspace, entity.Id)?.Children
            .Select(child => child.Node)
            .OfType<EntityHierarchyNode>()
            .Select(node => node.Entity)
            .OfType<ScalarTimeSeries>()
            .ToList() ?? [];

        // The two reads run one after the other, on the same instant now.
        var batteryLevel = await ReadAsync(series, BatteryLevelTag, now, cancellationToken);
        var failure = await ReadAsync(series, FailureTag, now, cancellationToken);
        var failureStatus = failure switch
        {
            null => AcquisitionStatus.Unknown,
            0 => AcquisitionStatus.OK,
            _ => AcquisitionStatus.Warning,
        };

        return new AcquisitionCustomColumnValues(batteryLevel, failureStatus, failure);
    }

    private static async Task<double?> ReadAsync(IEnumerable<ScalarTimeSeries> series, string tag, DateTime now, CancellationToken cancellationToken)
    {
        // Only the first matching series is read; any further series with the same tag are
        // ignored.
        if (series.FirstOrDefault(s => s.HasEntityTag(tag)) is not { } tagged)
        {
            return null;
        }

        var sample = await tagged.GetDataSampleAsync(new InstantTimeSeriesQuery(now), cancellationToken);

        return sample is null || sample.IsMissing || sample.IsInvalid() ? null : sample.Value;
    }
}
