/*
 * Keeps three registries keyed by entity type, which derived services fill. Lookups match every
 * registered type that the given entity type derives from or implements, so a registration made on
 * a base type also applies to its subtypes. The results are lazy LINQ queries that read the
 * dictionaries when enumerated, and repeated entries are dropped.
 */
namespace FendaVia.Em2s;

/// <summary>
/// Holds the entities, properties and scalar time series attached to each entity type.
/// </summary>
public abstract class EntityExtensionServiceBase : IEntityExtensionService
{
    protected AttachedEntityRegistrations AttachedEntitiesRegistrations { get; } = new();

    protected AttachedPropertyRegistrations AttachedPropertiesRegistrations { get; } = new();

    protected AttachedScalarTimeSeriesRegistrations AttachedScalarTimeSeriesRegistrations { get; } = new();

    public IEnumerable<Type> GetAttachedPropertiesTypes(Type entityType)
    {
        ValidationHelper.IsNotNull(entityType, nameof(entityType));

        // IsAssignableFrom lets a key for a base class or interface match too. A property type
        // listed under both EntityBase and a subtype is merged into one sequence, and Distinct
        // keeps a single copy of it.
        return AttachedPropertiesRegistrations.Where(registration => registration.Key.IsAssignableFrom(entityType))
            .SelectMany(registration => registration.Value)
            .Distinct();
    }

    public IEnumerable<string> GetAttachedScalarTimeSeriesTags(Type entityType)
    {
        ValidationHelper.IsNotNull(entityType, nameof(entityType));

        // Configurations whose Tag is null are dropped by OfType<string>, so a series registered
        // without a tag never appears here, and equal tags from several matching keys come out
        // once.
        return AttachedScalarTimeSeriesRegistrations.Where(registration => registration.Key.IsAssignableFrom(entityType))
            .SelectMany(registration => registration.Value)
            .Select(configuration => configuration.Tag)
            .OfType<string>()
            .Distinct();
    }
}

public class AttachedEntityRegistrations : Dictionary<Type, List<BaseAttachedEntityRegistrationConfiguration>>
{
}

public class AttachedPropertyRegistrations : Dictionary<Type, List<Type>>
{
}

public class AttachedScalarTimeSeriesRegistrations : Dictionary<Type, List<AttachedScalarTimeSeriesRegistrationConfiguration>>
{
}

public class BaseAttachedEntityRegistrationConfiguration
{
    public string? Tag { get; set; }
}

public class AttachedScalarTimeSeriesRegistrationConfiguration
{
    public string? Tag { get; set; }
}
