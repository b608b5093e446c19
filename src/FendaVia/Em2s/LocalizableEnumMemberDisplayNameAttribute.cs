using System.Reflection;

namespace FendaVia.Em2s;

/// <summary>
/// The display name of an enum member, read from a resource in the current UI culture.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class LocalizableEnumMemberDisplayNameAttribute : Attribute
{
    private readonly LocalizableString displayName;

    public LocalizableEnumMemberDisplayNameAttribute(Type resourceType, string resourceName)
    {
        displayName = LocalizableString.FromResource(resourceType, resourceName);
    }

    public string LocalizableDisplayName => displayName.ToString();

    /// <summary>
    /// The member's display name; its name when it has none.
    /// </summary>
    public static string GetDisplayName(Enum value)
    {
        ValidationHelper.IsNotNull(value, nameof(value));

        return value.GetType().GetField(value.ToString())?.GetCustomAttribute<LocalizableEnumMemberDisplayNameAttribute>()?.LocalizableDisplayName
            ?? value.ToString();
    }
}
