namespace Lordetro.Em2s.Application.Audit
{
    /// <summary>
    /// An audit entry as read back, with its category and action translated for display.
    /// </summary>
    public class AuditLog
    {
        public string User { get; set; } = string.Empty;

        public DateTime Time { get; set; }

        public string CategoryKey { get; set; } = string.Empty;

        public string Category { get; set; } = string.Empty;

        public string ActionKey { get; set; } = string.Empty;

        public string Action { get; set; } = string.Empty;
    }
}
