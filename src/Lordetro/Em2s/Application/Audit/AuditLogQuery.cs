namespace Lordetro.Em2s.Application.Audit
{
    /// <summary>
    /// Criteria for reading audit entries back. Passed unchanged to the audit log repository; a
    /// criterion left null selects everything.
    /// </summary>
    public class AuditLogQuery
    {
        /// <summary>
        /// UTC, inclusive.
        /// </summary>
        public DateTime? From { get; set; }

        /// <summary>
        /// UTC, exclusive.
        /// </summary>
        public DateTime? To { get; set; }

        public string? User { get; set; }
    }
}
