/*
 * Thrown by the Mustache renderer when no template matches a descriptor.
 */
namespace Lordetro.Em2s.Application.Notification;

public class TemplateNotFoundException : Exception
{
    public TemplateNotFoundException()
    {
    }
}
