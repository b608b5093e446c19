/*
 * Lets System.Text.Json handle every closed EntityCollection<T>: the factory matches the open
 * generic type and builds a Converter<T> for its entity type. That converter writes the collection
 * as a plain array of identifiers and reads such an array back as ids not yet resolved.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace FendaVia.Em2s.Configuration;

/// <summary>
/// Writes an <see cref="EntityCollection{T}"/> as the array of the identifiers of its entities.
/// </summary>
internal sealed class EntityCollectionJsonConverter : JsonConverterFactory
{
    public override bool CanConvert(Type typeToConvert)
    {
        return typeToConvert.IsGenericType && typeToConvert.GetGenericTypeDefinition() == typeof(EntityCollection<>);
    }

    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
    {
        // For EntityCollection<X>, this builds Converter<X>, which is a JsonConverter.
        return (JsonConverter)Activator.CreateInstance(typeof(Converter<>).MakeGenericType(typeToConvert.GetGenericArguments()))!;
    }

    private sealed class Converter<T> : JsonConverter<EntityCollection<T>> where T : EntityBase
    {
        public override EntityCollection<T> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // The entities are looked up only later, when the collection's Resolve runs.
            return new EntityCollection<T>(JsonSerializer.Deserialize<Guid[]>(ref reader, options)!);
        }

        public override void Write(Utf8JsonWriter writer, EntityCollection<T> value, JsonSerializerOptions options)
        {
            JsonSerializer.Serialize(writer, value.Ids, options);
        }
    }
}
