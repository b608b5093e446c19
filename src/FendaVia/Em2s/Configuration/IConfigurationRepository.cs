namespace FendaVia.Em2s.Configuration;

public interface IConfigurationRepositoriesFactory
{
}

/// <summary>
/// Reads the objects saved in one configuration version.
/// </summary>
public interface IConfigurationRepository : IDisposable
{
    IEnumerable<object> Get(ObjectCriteria criteria);
}
