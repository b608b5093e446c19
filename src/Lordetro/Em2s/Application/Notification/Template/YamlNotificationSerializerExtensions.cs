/*
 * Reads a template file as UTF-8 YAML and deserializes it into a NotificationTemplate, with
 * camelCase keys mapped to its properties by one static deserializer shared by all calls. Any
 * exception, from opening the stream through parsing, is logged with the file name when a logger
 * is given and becomes a null result instead of propagating.
 */
using System.Text;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace Lordetro.Em2s.Application.Notification.Template;

internal static class YamlNotificationSerializerExtensions
{
    private static readonly IDeserializer Deserializer = new DeserializerBuilder()
        .WithNamingConvention(CamelCaseNamingConvention.Instance)
        .Build();

    public static async Task<NotificationTemplate?> ToNotificationTemplateAsync(this IFileInfo fileInfo, ILogger? logger = null)
    {
        try
        {
            await using Stream stream = fileInfo.CreateReadStream();
            using var streamReader = new StreamReader(stream, Encoding.UTF8);
            return Deserializer.Deserialize<NotificationTemplate>(streamReader);
        }
        catch (Exception e)
        {
            logger?.LogError(e, "Error occured while reading template file: {TemplateFile}", fileInfo.Name);
            return null;
        }
    }
}
