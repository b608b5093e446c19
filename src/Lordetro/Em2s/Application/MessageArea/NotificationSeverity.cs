/*
 * The severity a system notice is raised with: information, warning or critical.
 */
namespace Lordetro.Em2s.Application.MessageArea;

public enum NotificationSeverity
{
    Information,
    Warning,
    Critical
}
