namespace FendaVia.Em2s;

/// <summary>
/// The display name of an entity type or property, read from a resource in the reader's culture.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
public class LocalizableDisplayNameAttribute : Attribute
{
    public LocalizableDisplayNameAttribute(Type resourceType, string resourceName)
    {
        LocalizableDisplayName = LocalizableString.FromResource(resourceType, resourceName);
    }

    public LocalizableString LocalizableDisplayName { get; }
}
