using System.Text.Json;

namespace FendaVia.Em2s.Runtime.Database;

/// <summary>
/// The forms values take in the platform database.
/// </summary>
internal static class StoredValues
{
    /// <summary>
    /// Times without a kind are taken as UTC.
    /// </summary>
    public static DateTime ToUtc(DateTime time) =>
        time.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(time, DateTimeKind.Utc) : time.ToUniversalTime();

    /// <summary>
    /// JSON of the parameters, each with its type's name, so they are read back with the type they
    /// were given with (their formatting depends on it).
    /// </summary>
    public static string SerializeTypedParameters(IEnumerable<object> parameters) =>
        JsonSerializer.Serialize(parameters.Select(parameter => new TypedParameter(parameter.GetType().AssemblyQualifiedName!, JsonSerializer.SerializeToElement(parameter, parameter.GetType()))));

    public static object[] DeserializeTypedParameters(string json) =>
        JsonSerializer.Deserialize<TypedParameter[]>(json)!
            .Select(parameter => parameter.Value.Deserialize(Type.GetType(parameter.Type, throwOnError: true)!)!)
            .ToArray();

    private sealed record TypedParameter(string Type, JsonElement Value);
}
