/*
 * Turns view data into a notification by rendering a Mustache template with Stubble. The
 * descriptor overload asks the injected template provider for a template matching the descriptor
 * and throws TemplateNotFoundException when none comes back. It then hands off to the template
 * overload, which renders content and title against the same view data and copies the content type
 * unchanged.
 */
using Stubble.Core.Builders;
using FendaVia.Em2s;
using Lordetro.Em2s.Application.Notification.Template;

namespace Lordetro.Em2s.Application.Notification;

/// <summary>
/// This implementation generate the content by rendering a template with Mustache framework
/// </summary>
internal class MustacheNotificationTemplateRenderer : INotificationTemplateRenderer
{
    private readonly INotificationTemplateProvider notificationTemplateProvider;

    public MustacheNotificationTemplateRenderer(INotificationTemplateProvider notificationTemplateProvider)
    {
        this.notificationTemplateProvider = notificationTemplateProvider;
    }

    public async Task<NotificationRender> RenderAsync(object viewData, NotificationTemplateDescriptorContext templateDescriptor, CancellationToken cancellationToken = default)
    {
        NotificationTemplate? bestMatchTemplate = await notificationTemplateProvider.GetNotificationTemplateAsync(templateDescriptor, cancellationToken);
        if (bestMatchTemplate == null)
        {
            throw new TemplateNotFoundException();
        }

        return await RenderAsync(viewData, bestMatchTemplate, cancellationToken);
    }

    public async Task<NotificationRender> RenderAsync(object viewData, NotificationTemplate template, CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(template, null);

        // A new Stubble renderer is built on every call, so no renderer state is shared between
        // renders.
        var stubble = new StubbleBuilder().Build();
        string contentWithData = await stubble.RenderAsync(template.Content, viewData);
        // A null or empty title is not rendered; the result then carries string.Empty as its
        // title.
        string title = string.IsNullOrEmpty(template.Title) ? string.Empty : await stubble.RenderAsync(template.Title, viewData);

        return new NotificationRender
        {
            Title = title,
            Content = contentWithData,
            ContentType = template.ContentType,
        };
    }
}
