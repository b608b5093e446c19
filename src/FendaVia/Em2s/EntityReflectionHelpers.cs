using System.Collections;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s;

/// <summary>
/// Reads the data members of entities the way the configuration store persists them.
/// </summary>
public static class EntityReflectionHelpers
{
    /// <summary>
    /// The public instance properties, indexers left out.
    /// </summary>
    public static IEnumerable<PropertyInfo> GetProperties(Type type)
    {
        ValidationHelper.IsNotNull(type, nameof(type));

        return ReflectionHelper.GetProperties(type).Where(property => property.GetIndexParameters().Length == 0);
    }

    /// <summary>
    /// The non-public instance properties marked <see cref="ConfigurationPersistableAttribute"/>,
    /// those private to a base type included; the store persists them beside the public ones.
    /// </summary>
    internal static IEnumerable<PropertyInfo> GetNonPublicPersistableProperties(Type type)
    {
        for (Type? current = type; current is not null; current = current.BaseType)
        {
            foreach (var property in current.GetProperties(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                if (property.IsDefined(typeof(ConfigurationPersistableAttribute)) && property.GetIndexParameters().Length == 0)
                {
                    yield return property;
                }
            }
        }
    }

    /// <summary>
    /// Whether the store writes the property's value with the name of its type: a persistable
    /// property whose declared type is abstract.
    /// </summary>
    internal static bool IsStoredWithTypeName(this PropertyInfo property)
    {
        return property.PropertyType.IsAbstract && property.IsDefined(typeof(ConfigurationPersistableAttribute));
    }

    /// <summary>
    /// Whether the property is stored with its entity: public to read and to write, not ignored, and
    /// marked as a data member when its type is a data contract.
    /// </summary>
    public static bool IsDataMember(this PropertyInfo property)
    {
        ValidationHelper.IsNotNull(property, nameof(property));

        if (property.GetMethod is not { IsPublic: true } || property.SetMethod is not { IsPublic: true }
            || property.IsDefined(typeof(JsonIgnoreAttribute), true) || property.IsDefined(typeof(IgnoreDataMemberAttribute), true))
        {
            return false;
        }

        return property.DeclaringType?.IsDefined(typeof(DataContractAttribute), true) != true
            || property.IsDefined(typeof(DataMemberAttribute), true);
    }

    /// <summary>
    /// Whether values of the type are sequences of items; a string is not.
    /// </summary>
    public static bool IsCollection(this Type type)
    {
        ValidationHelper.IsNotNull(type, nameof(type));

        return type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type);
    }
}
