/*
 * Builds one acquisition row for each data-connector time series under a workspace hierarchy node,
 * and can export those rows after filtering. GetAcquisitionsAsync takes the entity-level nodes
 * below the requested node. It keeps those holding a time series whose source has a data connector
 * and whose relevant parent is an entity. For each kept node, a fresh AcquisitionModelBuilder
 * combines the parent entity, the series and one shared current time, asking the status provider,
 * delay provider and custom column manager for the rest. ExportAcquisitionsAsync reuses that list,
 * drops rows failing the export filters and hands the rest to AcquisitionExporter in the requested
 * format.
 */
using System.Diagnostics.CodeAnalysis;
using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.Metadata;
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.Application.Hierarchy;

using Lordetro.Em2s.Application.Monitoring.Acquisition;

namespace Lordetro.Em2s.Application.Foundation.Monitoring.Acquisition;

internal class AcquisitionService : IAcquisitionService
{
    private readonly ITimeService timeService;
    private readonly IModelMetadata modelMetadata;
    private readonly AcquisitionExporter acquisitionExporter;
    private readonly IAcquisitionDelayProvider acquisitionDelayProvider;
    private readonly IHierarchyService hierarchyService;
    private readonly IAcquisitionCustomColumnManager customColumnManager;
    private readonly AcquisitionStatusProvider acquisitionStatusProvider;

    public AcquisitionService(
        ITimeService timeService,
        IModelMetadata modelMetadata,
        AcquisitionExporter acquisitionExporter,
        AcquisitionStatusProvider acquisitionStatusProvider,
        IAcquisitionDelayProvider acquisitionDelayProvider,
        IHierarchyService hierarchyService,
        IAcquisitionCustomColumnManager customColumnManager)
    {
        this.timeService = timeService;
        this.modelMetadata = modelMetadata;
        this.acquisitionExporter = acquisitionExporter;
        this.acquisitionDelayProvider = acquisitionDelayProvider;
        this.hierarchyService = hierarchyService;
        this.customColumnManager = customColumnManager;
        this.acquisitionStatusProvider = acquisitionStatusProvider;
    }

    public async Task<IEnumerable<AcquisitionModel>> GetAcquisitionsAsync(AcquisitionCriteriaModel criteria, CancellationToken cancellationToken)
    {
        var acquisitions = new List<AcquisitionModel>();
        var children = this.GetChildren(criteria);

        // The time is read once, so every row in a call is judged against the same instant.
        var time = this.timeService.GetCurrentUtcTime();
        foreach (var child in children)
        {
            // A child yields a row only when all three checks pass; any other child is skipped
            // without notice. The row describes the relevant parent entity rather than the time
            // series node itself.
            if (TryGetValidTimeSeries(child, out var ts) && IsAcquisitionTimeSeries(ts) && child.Node.RelevantParent is EntityHierarchyNode entityNode)
            {
                var acquisition = await this.ToAcquisitionModelAsync(entityNode.Entity, time, ts, cancellationToken);
                acquisitions.Add(acquisition);
            }
        }

        return acquisitions;
    }

    public async Task<string> ExportAcquisitionsAsync(Stream stream, AcquisitionExportCriteriaModel criteria, CancellationToken cancellationToken)
    {
        // The export criteria also act as the acquisition criteria, so the same hierarchy node
        // selects the rows before they are filtered.
        var acquisitions = await this.GetAcquisitionsAsync(criteria, cancellationToken);
      
        var filteredAcquisitions = this.FilterAcquisitions(criteria, acquisitions);
        return await this.acquisitionExporter.ExportAcquisitionsAsync(stream, filteredAcquisitions.ToList(), criteria.Format, cancellationToken);
    }

    private IEnumerable<AcquisitionModel> FilterAcquisitions(AcquisitionExportCriteriaModel criteria, IEnumerable<AcquisitionModel> acquisitions)
    {
        var acquisitionsResult = new List<AcquisitionModel>();
        foreach (var model in acquisitions)
        {
            if (PassFilters(model, criteria.Filters))
            {
                acquisitionsResult.Add(model);
            }
        }
        return acquisitionsResult;
    }

    /// <summary>
    /// A row passes only if it matches at least one entry in each of the four filter lists. A null
    /// filter model, or a null or empty list, does not filter.
    /// </summary>
    private static bool PassFilters(AcquisitionModel model, AcquisitionExportFilterModel? filterModel)
    {
        if (filterModel == null)
        {
            return true;
        }

        var statusFilter = IsEmptyOrAny(filterModel.StatusFilters, filter => model.AcquisitionStatus == filter.FilterValue);

        var delayFilter = IsEmptyOrAny(filterModel.DelayFilters, filter => model.AcquisitionDelayStatus == filter.FilterValue);

        var quantityFilter = IsEmptyOrAny(filterModel.QuantityFilters, filter => model.Quantity == filter.FilterValue);

        // A filter whose value is an empty string matches every entity type, while a null value
        // matches only a null EntityType; with type filters "" and "X", every row passes.
        var typeFilter = IsEmptyOrAny(filterModel.TypeFilters, filter => filter.FilterValue?.Length == 0 || model.EntityType == filter.FilterValue);

        return statusFilter && delayFilter && quantityFilter && typeFilter;
    }

    /// <summary>
    /// True when the list is null or has no items, so that list does not restrict; otherwise true
    /// when any entry matches. The second Any runs only after the first has shown the list is
    /// non-null.
    /// </summary>
    private static bool IsEmptyOrAny<T>(IEnumerable<T>? filters, Func<T, bool> match) => filters?.Any() != true || filters.Any(match);

    private List<HierarchyNodeView> GetChildren(AcquisitionCriteriaModel criteria)
    {
        // Finds the node by id in the workspace hierarchy and returns its entity-level nodes as a
        // list, so the loop and its awaits work on a fixed set.
        var definition = this.hierarchyService.GetDefinition(DefaultHierarchyDefinitions.WorkspaceHierarchy);
        var node = this.hierarchyService.GetNode(definition, criteria.HierarchyNodeId);

        return node.SelectEntityNodes<EntityBase>(HierarchyLevel.Entity).ToList();
    }

    private static bool TryGetValidTimeSeries(HierarchyNodeView child, [NotNullWhen(true)] out TimeSeriesBase? timeSeries)
    {
        // Succeeds only for entity nodes whose entity is a time series; NotNullWhen lets callers
        // use the result without a null check after true.
        if (child.Node is EntityHierarchyNode { Entity: TimeSeriesBase ts })
        {
            
            timeSeries = ts;
            return true;
        }

        timeSeries = null;
        return false;
    }

    /// <summary>
    /// A series counts as an acquisition only when its source implements
    /// IDataConnectorTimeSeriesSource with a non-null DataConnector; GetConnectorInfoAsync relies
    /// on this check having passed.
    /// </summary>
    private static bool IsAcquisitionTimeSeries(TimeSeriesBase ts) => ts.Source is IDataConnectorTimeSeriesSource { DataConnector: not null };

    private async Task<AcquisitionModel> ToAcquisitionModelAsync(EntityBase parent, DateTime time, TimeSeriesBase ts, CancellationToken cancellationToken)
    {
        return await new AcquisitionModelBuilder(this.modelMetadata, this.acquisitionStatusProvider, this.acquisitionDelayProvider, this.customColumnManager)
            .WithCurrentTime(time)
            .WithParentEntity(parent)
            .WithTimeSeries(ts)
            .BuildAsync(cancellationToken);
    }

    /// <summary>
    /// A one-shot builder created for each row: it gathers the parent entity, time series and
    /// current time, and all three With calls must come before BuildAsync.
    /// </summary>
    private class AcquisitionModelBuilder
    {
        private readonly IModelMetadata modelMetadata;
        private readonly AcquisitionStatusProvider acquisitionStatusProvider;
        private readonly IAcquisitionDelayProvider acquisitionDelayProvider;
        private readonly IAcquisitionCustomColumnManager customColumnManager;

        private DateTime? currentTime;
        private EntityBase? parentEntity;
        private TimeSeriesBase? timeSeries;

        private string? parentType;
        private string? parentTypeDisplayName;

        public AcquisitionModelBuilder(IModelMetadata modelMetadata, AcquisitionStatusProvider acquisitionStatusProvider, IAcquisitionDelayProvider acquisitionDelayProvider, IAcquisitionCustomColumnManager customColumnManager)
        {
            this.modelMetadata = modelMetadata;
            this.acquisitionStatusProvider = acquisitionStatusProvider;
            this.acquisitionDelayProvider = acquisitionDelayProvider;
            this.customColumnManager = customColumnManager;
        }

        public AcquisitionModelBuilder WithCurrentTime(DateTime time)
        {
            this.currentTime = time;
            return this;
        }

        public AcquisitionModelBuilder WithParentEntity(EntityBase parentEntity)
        {
            this.parentEntity = parentEntity;

            // The type name and its metadata display name are worked out when the parent is set,
            // so BuildAsync only reads the stored strings.
            var type = parentEntity.GetType();
            this.parentType = type.ToString();
            this.parentTypeDisplayName = this.modelMetadata.GetDisplayName(type);

            return this;
        }

        public AcquisitionModelBuilder WithTimeSeries(TimeSeriesBase ts)
        {
            this.timeSeries = ts;
            return this;
        }

        public async Task<AcquisitionModel> BuildAsync(CancellationToken cancellationToken)
        {
            // Missing any of the three inputs is a usage error, raised before any provider is
            // called.
            if (this.parentEntity == null || this.timeSeries == null || this.currentTime == null)
            {
                throw new InvalidOperationException("Parent entity, time series and currentTime must be set before building");
            }

            // Connector status, delay and custom columns are fetched in this order, each awaited
            // in turn, all for the same current time.
            var (acqStatus, statusDisplay, source) = await this.GetConnectorInfoAsync(this.currentTime.Value, cancellationToken);

            var delayInfo = this.acquisitionDelayProvider.GetAcquisitionDelayInfo(this.currentTime.Value, this.timeSeries);

            var customColumnValues = await this.customColumnManager.GetColumnValuesAsync(this.parentEntity, this.currentTime.Value, cancellationToken);

            // Quantity falls back to an empty string when the series has none; the null-forgiving
            // operators do nothing at run time, so a null name or source reaches the model as is.
            return new AcquisitionModel(
                this.parentEntity.Id,
                this.parentEntity.Name!,
                this.parentType!,
                this.parentTypeDisplayName!,
                this.timeSeries.Name!,
                acqStatus,
                statusDisplay,
                source!,
                delayInfo.AcquisitionDelayStatus,
                delayInfo.DurationSinceLastValue,
                this.timeSeries.LastDataSampleTime,
                this.timeSeries.Quantity?.Name ?? string.Empty,
                this.timeSeries.GetFullName(),
                customColumnValues.EquipmentBatteryLevel,
                customColumnValues.EquipmentFailureStatus,
                customColumnValues.EquipmentFailure);
        }

        private async Task<(AcquisitionStatus Status, string StringStatus, string? Source)> GetConnectorInfoAsync(DateTime currentTime, CancellationToken cancellationToken)
        {
            // The explicit cast assumes IsAcquisitionTimeSeries already accepted this source; the
            // connector's name becomes the row's source value.
            var source = (IDataConnectorTimeSeriesSource?)this.timeSeries!.Source;
            var connector = source!.DataConnector!;

            var status = await this.acquisitionStatusProvider.GetStatusAsync(currentTime, connector, cancellationToken);
            return (status, this.acquisitionStatusProvider.GetFormattedStatus(status), connector?.Name);
        }
    }
}
