/*
 * Builds the application with its template folder pointed at a temporary directory of YAML
 * templates. It then resolves the registered renderer and checks three things: a descriptor's
 * attributes pick the template, its placeholders are filled from the view object's properties, and
 * a descriptor that matches no template throws.
 */
using Lordetro.Em2s.Application.Notification;
using Lordetro.Em2s.Application.Notification.Template;
using Microsoft.Extensions.DependencyInjection;

namespace Em2s.Tests.Notification;

/// <summary>
/// Rendering through the services as the start registers them, with the template folder set.
/// </summary>
public class NotificationRenderTests
{
    [Fact]
    public async Task TemplateFoundByItsDescriptorIsRenderedWithTheViewData()
    {
        // A folder of its own per run, so only the two templates written here can match; it is
        // deleted at the end.
        var folder = Directory.CreateTempSubdirectory();
        File.WriteAllText(Path.Combine(folder.FullName, "alarm.yml"), """
            title: "Alarm on {{Site}}"
            content: "Level {{Level}} reached"
            contentType: text/plain
            attributes:
              kind: alarm
            """);
        // A second template with the .yaml extension and another kind, so the lookup has to choose
        // between candidates.
        File.WriteAllText(Path.Combine(folder.FullName, "report.yaml"), """
            content: "Report"
            attributes:
              kind: report
            """);
        await using var app = Program.CreateApplication([$"--Notification:TemplateFolder={folder.FullName}"], _ => { });
        var renderer = app.Services.GetRequiredService<INotificationTemplateRenderer>();

        // The descriptor asks for kind ALARM while the file says alarm, and the alarm template is
        // still the one rendered.
        var render = await renderer.RenderAsync(new { Site = "North", Level = 3 }, Descriptor("ALARM"));

        Assert.Equal(("Alarm on North", "Level 3 reached", "text/plain"), (render.Title, render.Content, render.ContentType));
        await Assert.ThrowsAsync<TemplateNotFoundException>(() => renderer.RenderAsync(new { }, Descriptor("invoice")));
        folder.Delete(recursive: true);
    }

    private static NotificationTemplateDescriptorContext Descriptor(string kind) =>
        new() { Attributes = new Dictionary<string, string?> { ["kind"] = kind } };
}
