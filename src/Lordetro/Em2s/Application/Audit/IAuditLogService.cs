namespace Lordetro.Em2s.Application.Audit
{
    public interface IAuditLogService
    {
        Task LogForUserAsync(AuditLogActionDefinition action, string userName, params object[] parameters);

        /// <summary>
        /// Logs under the name of the user of the current HTTP request.
        /// </summary>
        Task LogForCurrentUserAsync(AuditLogActionDefinition action, params object[] parameters);
    }
}
