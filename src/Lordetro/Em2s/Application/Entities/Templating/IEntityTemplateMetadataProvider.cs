namespace Lordetro.Em2s.Application.Entities.Templating
{
    /// <summary>
    /// The template metadata of entity types, merged from their classes, interfaces and attached
    /// properties.
    /// </summary>
    public interface IEntityTemplateMetadataProvider
    {
        EntityTemplateMetadata GetEntityMetadata(Type entityType);
    }
}
