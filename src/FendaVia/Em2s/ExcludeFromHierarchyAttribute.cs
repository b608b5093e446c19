namespace FendaVia.Em2s;

/// <summary>
/// Keeps a property of an entity out of the hierarchies built from it.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class ExcludeFromHierarchyAttribute : Attribute
{
}
