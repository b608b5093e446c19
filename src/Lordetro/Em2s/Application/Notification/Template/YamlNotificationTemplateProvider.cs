/*
 * Supplies notification templates read from YAML files through the shared base class and chooses
 * among them by attribute score. Each lookup first awaits PrepareCache and then asks
 * GetYamlTemplateFromCache for a template for the context. Files become templates through the YAML
 * serializer extension, which yields null for unreadable files.
 */
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;
using Lordetro.Em2s.Application.Web.API;

namespace Lordetro.Em2s.Application.Notification.Template;

internal class YamlNotificationTemplateProvider : YamlTemplateProviderBase<NotificationTemplate, INotificationTemplateFileProvider>, INotificationTemplateProvider
{
    public YamlNotificationTemplateProvider(IEnumerable<INotificationTemplateFileProvider> fileProviders, ILogger<YamlNotificationTemplateProvider> logger) : base(fileProviders, logger)
    {
    }

    public async Task<NotificationTemplate?> GetNotificationTemplateAsync(NotificationTemplateDescriptorContext context, CancellationToken cancellationToken = default)
    {
        await PrepareCache();
        return GetYamlTemplateFromCache(context);
    }

    protected override async Task<NotificationTemplate?> ToTemplateAsync(IFileInfo fileInfo)
    {
        return await fileInfo.ToNotificationTemplateAsync(Logger);
    }

    /// <summary>
    /// Counts the context attributes that the template also defines with an equal value, compared
    /// case-insensitively; attributes the template lacks add nothing. A single conflicting value
    /// disqualifies the template with -1. For example, context {channel: mail, lang: en} scores 1
    /// against template {channel: Mail}, -1 against {lang: fr}, and 0 against {}.
    /// </summary>
    protected override int ComputeTemplateScore(NotificationTemplate template, TemplateDescriptorContextBase context)
    {
        var score = 0;
        foreach (KeyValuePair<string, string?> attribute in context.Attributes)
        {
            if (template.Attributes.TryGetValue(attribute.Key, out string? value))
            {
                if (!string.Equals(value, attribute.Value, StringComparison.OrdinalIgnoreCase))
                {
                    // Not a valid template
                    return -1;
                }

                // Matching template give one point
                score++;
            }
        }

        return score;
    }
}
