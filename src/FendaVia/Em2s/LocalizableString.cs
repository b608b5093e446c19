/*
 * Holds either a fixed text or the type and entry name of a resource, and turns it into text only
 * when asked. For a resource, the text is looked up in the requested culture on every call, so the
 * same instance can give different languages. ToString and the implicit conversion to string both
 * use the current UI culture.
 */
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using System.Resources;

namespace FendaVia.Em2s;

/// <summary>
/// A text resolved in the culture asked for: either a resource entry, read when the value is
/// needed, or a fixed string.
/// </summary>
public class LocalizableString
{
    private readonly Type? resourceType;
    /// <summary>
    /// This holds the text itself when resourceType is null, and otherwise the name of the resource
    /// entry.
    /// </summary>
    private readonly string value;

    private LocalizableString(Type? resourceType, string value)
    {
        this.resourceType = resourceType;
        this.value = value;
    }

    public static LocalizableString Empty { get; } = FromString(string.Empty);

    public static LocalizableString FromString(string value)
    {
        ValidationHelper.IsNotNull(value, nameof(value));

        return new LocalizableString(null, value);
    }

    public static LocalizableString FromResource(Type resourceType, string name)
    {
        ValidationHelper.IsNotNull(resourceType, nameof(resourceType));
        ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));

        return new LocalizableString(resourceType, name);
    }

    /// <summary>
    /// The expression is expected to be a property read such as () =&gt; Resources.Title. Its
    /// declaring class becomes the resource type and the property name becomes the entry name.
    /// </summary>
    public static LocalizableString FromResource(Expression<Func<string>> resource)
    {
        ValidationHelper.IsNotNull(resource, nameof(resource));

        var member = resource.Body as MemberExpression
            ?? throw new ArgumentException("The expression must read a resource property.", nameof(resource));

        return FromResource(member.Member.DeclaringType!, member.Member.Name);
    }

    public string GetValue(CultureInfo culture)
    {
        if (resourceType is null)
        {
            return value;
        }

        // The resource type must have a static ResourceManager property, which may be non-public.
        // If it has none, the null-forgiving accesses throw on use, not at creation.
        var resourceManager = (ResourceManager)resourceType
            .GetProperty("ResourceManager", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)!
            .GetValue(null)!;

        // An entry missing in every culture gives back its name, so a typo shows up as the raw
        // name instead of an empty text.
        return resourceManager.GetString(value, culture) ?? value;
    }

    public override string ToString()
    {
        return GetValue(CultureInfo.CurrentUICulture);
    }

    /// <summary>
    /// Converting to string uses the current UI culture, the same as ToString.
    /// </summary>
    public static implicit operator string(LocalizableString localizableString)
    {
        return localizableString.ToString();
    }
}
