using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;

namespace Lordetro.Em2s.Application.Notification.Template;

/// <summary>
/// The template files of the folder the settings name. A folder that does not exist holds no
/// template.
/// </summary>
internal sealed class NotificationTemplateFolder : INotificationTemplateFileProvider
{
    private readonly IFileProvider files;

    public NotificationTemplateFolder(IOptions<NotificationTemplateOptions> options, IHostEnvironment environment)
    {
        var folder = Path.Combine(environment.ContentRootPath, options.Value.TemplateFolder);
        files = Directory.Exists(folder) ? new PhysicalFileProvider(folder) : new NullFileProvider();
    }

    public IFileInfo GetFileInfo(string subpath) => files.GetFileInfo(subpath);

    public IDirectoryContents GetDirectoryContents(string subpath) => files.GetDirectoryContents(subpath);

    public IChangeToken Watch(string filter) => files.Watch(filter);
}
