using System.Reflection;

namespace FendaVia.Em2s.Metadata;

/// <summary>
/// Reads what the entity types say of themselves through their attributes.
/// </summary>
internal sealed class ModelMetadata : IModelMetadata
{
    /// <summary>
    /// The type's <see cref="LocalizableDisplayNameAttribute"/>, or else its name.
    /// </summary>
    public string GetDisplayName(Type type)
    {
        ValidationHelper.IsNotNull(type, nameof(type));

        return type.GetCustomAttribute<LocalizableDisplayNameAttribute>(inherit: false)?.LocalizableDisplayName.ToString() ?? type.Name;
    }
}
