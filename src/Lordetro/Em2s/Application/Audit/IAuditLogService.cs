namespace Lordetro.Em2s.Application.Audit
{
    public interface IAuditLogService
    {
        /// <summary>
        /// The entries the query selects, newest first, with their category and action translated
        /// in the current UI culture.
        /// </summary>
        Task<IReadOnlyCollection<AuditLog>> GetLogsAsync(AuditLogQuery query);

        Task LogForUserAsync(AuditLogActionDefinition action, string userName, params object[] parameters);

        /// <summary>
        /// Logs under the name of the user of the current HTTP request.
        /// </summary>
        Task LogForCurrentUserAsync(AuditLogActionDefinition action, params object[] parameters);
    }
}
