using Microsoft.Extensions.FileProviders;

namespace Lordetro.Em2s.Application.Notification.Template;

/// <summary>
/// A place holding notification template files (*.yml, *.yaml).
/// </summary>
public interface INotificationTemplateFileProvider : IFileProvider
{
}
