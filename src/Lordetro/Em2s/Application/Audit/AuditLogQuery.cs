namespace Lordetro.Em2s.Application.Audit
{
    /// <summary>
    /// Criteria for reading audit entries back. Passed unchanged to the audit log repository.
    /// </summary>
    public class AuditLogQuery
    {
    }
}
