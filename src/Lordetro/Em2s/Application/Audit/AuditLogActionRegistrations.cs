namespace Lordetro.Em2s.Application.Audit
{
    /// <summary>
    /// The audit actions the program knows, used to show stored entries with their display names.
    /// Filled at the start through <c>context.Features.Audit(...)</c>, read-only afterwards.
    /// </summary>
    public class AuditLogActionRegistrations
    {
        private readonly List<AuditLogActionDefinition> auditLogActions = [];

        public IEnumerable<AuditLogActionDefinition> AuditLogActions => auditLogActions;

        internal void Add(AuditLogActionDefinition action)
        {
            auditLogActions.Add(action);
        }
    }
}
