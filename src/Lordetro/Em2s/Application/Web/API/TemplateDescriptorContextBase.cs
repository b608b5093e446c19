namespace Lordetro.Em2s.Application.Web.API;

/// <summary>
/// What a template is looked up by: attributes that the templates' own attributes must match.
/// </summary>
public abstract class TemplateDescriptorContextBase
{
    public IReadOnlyDictionary<string, string?> Attributes { get; init; } = new Dictionary<string, string?>();
}
