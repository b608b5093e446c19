namespace FendaVia.Em2s;

/// <summary>
/// What modules attach to the entity types they do not define, for an entity type and the types it
/// derives from.
/// </summary>
public interface IEntityExtensionService
{
    IEnumerable<Type> GetAttachedPropertiesTypes(Type entityType);

    /// <summary>
    /// The tags under which scalar time series are attached to entities of the type.
    /// </summary>
    IEnumerable<string> GetAttachedScalarTimeSeriesTags(Type entityType);
}
