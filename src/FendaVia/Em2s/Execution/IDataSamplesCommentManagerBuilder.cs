namespace FendaVia.Em2s.Execution;

/// <summary>
/// Handed to <c>ConfigureTimeSeriesDataSamplesCommentRepository</c>.
/// </summary>
public interface IDataSamplesCommentManagerBuilder : IEntityStoreServiceRegistration
{
}
