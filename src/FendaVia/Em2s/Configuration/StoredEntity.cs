using System.Reflection;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace FendaVia.Em2s.Configuration;

/// <summary>
/// An entity as the configuration store keeps it: System.Text.Json of its public properties and
/// of its non-public ones marked <see cref="ConfigurationPersistableAttribute"/>, and its type's
/// assembly-qualified name; a persistable property of an abstract type keeps its value's type
/// name too. Each read makes new entity objects, so no two loads share one.
/// </summary>
internal sealed record StoredEntity(Guid Id, string TypeName, string Data)
{
    private static readonly JsonSerializerOptions Options = new()
    {
        TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { AddNonPublicPersistableProperties } }
    };

    public static StoredEntity From(EntityBase entity)
    {
        Type type = entity.GetType();

        return new StoredEntity(entity.Id, type.AssemblyQualifiedName!, JsonSerializer.Serialize(entity, type, Options));
    }

    public EntityBase ToEntity()
    {
        Type type = Type.GetType(TypeName, throwOnError: true)!;

        return (EntityBase)JsonSerializer.Deserialize(Data, type, Options)!;
    }

    /// <summary>
    /// Stores each such property under its data member name. A public property of that name is
    /// left out: it is the view the type gives of the stored one.
    /// </summary>
    private static void AddNonPublicPersistableProperties(JsonTypeInfo typeInfo)
    {
        if (typeInfo.Kind != JsonTypeInfoKind.Object)
        {
            return;
        }

        foreach (PropertyInfo property in EntityReflectionHelpers.GetNonPublicPersistableProperties(typeInfo.Type))
        {
            string name = property.GetCustomAttribute<DataMemberAttribute>()?.Name ?? property.Name;

            if (typeInfo.Properties.FirstOrDefault(p => p.Name == name) is { } view)
            {
                typeInfo.Properties.Remove(view);
            }

            JsonPropertyInfo jsonProperty = typeInfo.CreateJsonPropertyInfo(property.PropertyType, name);
            jsonProperty.Get = property.GetValue;
            jsonProperty.Set = property.SetValue;
            jsonProperty.AttributeProvider = property;
            typeInfo.Properties.Add(jsonProperty);
        }

        foreach (JsonPropertyInfo jsonProperty in typeInfo.Properties)
        {
            if (jsonProperty.AttributeProvider is PropertyInfo property && property.IsStoredWithTypeName())
            {
                jsonProperty.CustomConverter = (JsonConverter)Activator.CreateInstance(typeof(TypeNameJsonConverter<>).MakeGenericType(property.PropertyType))!;
            }
        }
    }
}
