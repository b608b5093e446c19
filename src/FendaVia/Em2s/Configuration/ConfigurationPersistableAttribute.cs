namespace FendaVia.Em2s.Configuration;

/// <summary>
/// Marks a property that is part of the entity's configuration.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class ConfigurationPersistableAttribute : Attribute
{
}
