/*
 * Lets the audit hook add action definitions to the shared registrations. It rejects null and
 * returns itself so calls can chain.
 */
using FendaVia.Em2s;

namespace Lordetro.Em2s.Application.Audit
{
    /// <summary>
    /// Given to the <c>Features.Audit(...)</c> hook to register audit action types.
    /// </summary>
    public class AuditOptions
    {
        private readonly AuditLogActionRegistrations registrations;

        internal AuditOptions(AuditLogActionRegistrations registrations)
        {
            this.registrations = registrations;
        }

        public AuditOptions RegisterAuditLogType(AuditLogActionDefinition action)
        {
            ValidationHelper.IsNotNull(action, nameof(action));

            // Duplicates are not checked, so an action registered twice is listed twice.
            registrations.Add(action);

            return this;
        }
    }
}
