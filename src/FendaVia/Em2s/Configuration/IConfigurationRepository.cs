namespace FendaVia.Em2s.Configuration;

public interface IConfigurationRepositoriesFactory
{
    IConfigurationRepository CreateConfigurationRepository(ConfigurationVersion version);
}

/// <summary>
/// The objects saved in one configuration version. Only the open version can be written.
/// </summary>
public interface IConfigurationRepository : IDisposable
{
    /// <summary>
    /// The version's entities matching the criteria's object ids and types; the other parts of
    /// the criteria are not applied here (the entity store's Find applies them in memory).
    /// </summary>
    IEnumerable<object> Get(ObjectCriteria criteria);

    /// <summary>
    /// Inserts the entities or replaces those already in the version with the same id.
    /// </summary>
    void Save(IEnumerable<EntityBase> entities);

    void Delete(IEnumerable<Guid> ids);
}
