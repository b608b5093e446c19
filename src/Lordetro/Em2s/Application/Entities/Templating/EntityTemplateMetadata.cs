namespace Lordetro.Em2s.Application.Entities.Templating
{
    /// <summary>
    /// The properties templates may use on entities of a type, its derived types included;
    /// registered as a service by the modules defining the type.
    /// </summary>
    public class EntityTemplateMetadata
    {
        public EntityTemplateMetadata(Type type, IEnumerable<EntityTemplatePropertyMetadata> properties)
        {
            FendaVia.Em2s.ValidationHelper.IsNotNull(type, nameof(type));
            FendaVia.Em2s.ValidationHelper.AllItemsAreNotNull(properties, nameof(properties));

            Type = type;
            Properties = properties.ToList();
        }

        public Type Type { get; }

        public IEnumerable<EntityTemplatePropertyMetadata> Properties { get; }
    }
}
