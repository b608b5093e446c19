namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// A source whose samples are acquired through a data connector.
/// </summary>
public interface IDataConnectorTimeSeriesSource
{
    Connector? DataConnector { get; }
}
