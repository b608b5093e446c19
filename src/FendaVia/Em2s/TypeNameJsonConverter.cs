using System.Text.Json;
using System.Text.Json.Serialization;

namespace FendaVia.Em2s;

/// <summary>
/// Writes a value with its type's assembly-qualified name beside its properties, so the
/// configuration store reads a base-typed property back as the type it was saved as.
/// </summary>
internal sealed class TypeNameJsonConverter<TBase> : JsonConverter<TBase> where TBase : class
{
    private const string TypePropertyName = "Type";
    private const string ValuePropertyName = "Value";

    public override TBase? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        using JsonDocument document = JsonDocument.ParseValue(ref reader);
        Type type = Type.GetType(document.RootElement.GetProperty(TypePropertyName).GetString()!, throwOnError: true)!;

        return (TBase?)document.RootElement.GetProperty(ValuePropertyName).Deserialize(type, options);
    }

    public override void Write(Utf8JsonWriter writer, TBase value, JsonSerializerOptions options)
    {
        writer.WriteStartObject();
        writer.WriteString(TypePropertyName, value.GetType().AssemblyQualifiedName);
        writer.WritePropertyName(ValuePropertyName);
        JsonSerializer.Serialize(writer, value, value.GetType(), options);
        writer.WriteEndObject();
    }
}
