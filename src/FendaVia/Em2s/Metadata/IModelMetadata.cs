namespace FendaVia.Em2s.Metadata;

/// <summary>
/// Describes the entity types of the model the modules define.
/// </summary>
public interface IModelMetadata
{
    /// <summary>
    /// The name a type is shown with, in the current UI culture.
    /// </summary>
    string GetDisplayName(Type type);
}
