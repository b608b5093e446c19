namespace FendaVia.Em2s.Execution;

/// <summary>
/// Handed to <c>ConfigureForecastTimeSeriesRepository</c> and returned by
/// <c>UseTimeSeriesForecastManager</c>.
/// </summary>
public interface ITimeSeriesForecastDataManagerBuilder : IEntityStoreServiceRegistration
{
}
