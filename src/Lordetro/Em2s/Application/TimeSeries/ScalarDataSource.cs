namespace Lordetro.Em2s.Application.TimeSeries;

/// <summary>
/// A data source of numbers.
/// </summary>
public abstract class ScalarDataSource(Guid identifier) : DataSource(identifier);
