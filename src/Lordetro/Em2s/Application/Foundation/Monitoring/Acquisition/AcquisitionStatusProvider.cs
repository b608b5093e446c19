/*
 * Works out a data connector's acquisition status from its execution-fault time series and maps a
 * status to its localizable display name. GetStatusAsync keeps the first status computed for each
 * connector Id for the life of the instance. Later calls for that connector return the cached
 * status even when given a different time.
 */
using System.Reflection;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.Application.Monitoring.Acquisition;

namespace Lordetro.Em2s.Application.Foundation.Monitoring.Acquisition;

internal class AcquisitionStatusProvider
{
    private readonly Dictionary<Guid, AcquisitionStatus> connectorStatusCache = new();

    internal async Task<AcquisitionStatus> GetStatusAsync(DateTime time, Connector? connector, CancellationToken cancellationToken)
    {
        if (connector == null)
        {
            return AcquisitionStatus.Unknown;
        }

        if (!this.connectorStatusCache.TryGetValue(connector.Id, out var status))
        {
            var connectorStatus = await this.GetConnectorStatusAsync(time, connector, cancellationToken);
            this.connectorStatusCache.Add(connector.Id, connectorStatus);
            return connectorStatus;
        }

        return status;
    }

    internal string GetFormattedStatus(AcquisitionStatus acquisitionStatus)
    {
        // The enum field is found by the value's name: a value with no named member, such as a
        // cast integer, has no field and gives an empty string, as does a member without the
        // attribute.
        var fieldInfo = typeof(AcquisitionStatus).GetField(acquisitionStatus.ToString());
        var displayAttribute = fieldInfo?.GetCustomAttribute<LocalizableEnumMemberDisplayNameAttribute>();
        return displayAttribute?.LocalizableDisplayName ?? string.Empty;
    }

    private async Task<AcquisitionStatus> GetConnectorStatusAsync(DateTime time, Connector? connector, CancellationToken cancellationToken)
    {
        if (connector?.ExecutionFaultTimeSeries is null)
        {
            return AcquisitionStatus.Unknown;
        }

        var query = new InstantTimeSeriesQuery(time.RoundToSeconds());
        DataSample<double>? sample = await connector.ExecutionFaultTimeSeries.GetDataSampleAsync(query, cancellationToken);

        if (sample == null || sample.IsInvalid() || sample.IsMissing)
        {
            return AcquisitionStatus.Unknown;
        }

        // A valid fault value of exactly 0 means OK; any other value, such as 1 or 0.5, gives
        // Warning.
        return sample.Value switch
        {
            0 => AcquisitionStatus.OK,
            _ => AcquisitionStatus.Warning,
        };
    }
}
