namespace FendaVia.Em2s.Execution;

/// <summary>
/// Handed to <c>ConfigureTimeSeriesRepository</c> and returned by <c>UseTimeSeriesManager</c>.
/// </summary>
public interface ITimeSeriesManagerBuilder : IEntityStoreServiceRegistration
{
}
