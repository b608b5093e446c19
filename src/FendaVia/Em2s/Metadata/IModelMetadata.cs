namespace FendaVia.Em2s.Metadata;

/// <summary>
/// Describes the entity types of the model the modules define.
/// </summary>
public interface IModelMetadata
{
}
