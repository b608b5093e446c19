namespace FendaVia.Em2s;

/// <summary>
/// Holds the entities, properties and scalar time series attached to each entity type.
/// </summary>
public abstract class EntityExtensionServiceBase
{
    protected AttachedEntityRegistrations AttachedEntitiesRegistrations { get; } = new();

    protected AttachedPropertyRegistrations AttachedPropertiesRegistrations { get; } = new();

    protected AttachedScalarTimeSeriesRegistrations AttachedScalarTimeSeriesRegistrations { get; } = new();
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
