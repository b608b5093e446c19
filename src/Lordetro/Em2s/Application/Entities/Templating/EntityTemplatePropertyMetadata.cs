namespace Lordetro.Em2s.Application.Entities.Templating
{
    /// <summary>
    /// A property templates may use; a later declaration of the same name replaces an earlier one.
    /// </summary>
    public class EntityTemplatePropertyMetadata
    {
        public EntityTemplatePropertyMetadata(string propertyName)
        {
            FendaVia.Em2s.ValidationHelper.IsNotNullOrWhiteSpace(propertyName, nameof(propertyName));

            PropertyName = propertyName;
        }

        public string PropertyName { get; }
    }
}
