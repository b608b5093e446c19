using Lordetro.Em2s.Application.Audit;

namespace Lordetro.Em2s.Application.Foundation.Audit;

/// <summary>
/// A repository containing audit logs.
/// </summary>
public interface IAuditLogRepository
{
    /// <summary>
    /// Create audit log.
    /// </summary>
    Task CreateAsync(AuditLogModel auditLogModel);

    /// <summary>
    /// Get audit log.
    /// </summary>
    Task<AuditLogModel[]> GetLogsAsync(AuditLogQuery query);
}
