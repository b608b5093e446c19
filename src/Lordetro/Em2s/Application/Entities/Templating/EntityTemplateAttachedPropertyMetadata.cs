namespace Lordetro.Em2s.Application.Entities.Templating
{
    /// <summary>
    /// The property templates may use on entities to which the attached property type
    /// <see cref="OutputType"/> is attached.
    /// </summary>
    public class EntityTemplateAttachedPropertyMetadata : EntityTemplatePropertyMetadata
    {
        public EntityTemplateAttachedPropertyMetadata(string propertyName, Type outputType)
            : base(propertyName)
        {
            FendaVia.Em2s.ValidationHelper.IsNotNull(outputType, nameof(outputType));

            OutputType = outputType;
        }

        public Type OutputType { get; }
    }
}
