/*
 * Declares the audit log category for entity comments and three action definitions (created,
 * updated, deleted) in that category. Each definition pairs a fixed key with a localizable display
 * name taken from EntityCommentUIResources.
 */
using Lordetro.Em2s.Application.Audit;
using Lordetro.Em2s.Application.Foundation.EntityComment;

namespace Lordetro.Em2s.Application.EntityComment;

internal static class EntityCommentAuditLogDefinitions
{
    /// <summary>
    /// This field must come before the action fields: static readonly initializers run in textual
    /// order, so moving it below them would pass null as their category.
    /// </summary>
    public static readonly AuditLogCategory EntityCommentLog =
        AuditLogCategory.Create("EntityCommentLog", FendaVia.Em2s.LocalizableString.FromResource(() => EntityCommentUIResources.EntityCommentLogAudit));

    public static readonly AuditLogActionDefinition EntityCommentCreated =
        AuditLogActionDefinition.Create(
            EntityCommentLog,
            "EntityCommentCreated", 
            FendaVia.Em2s.LocalizableString.FromResource(() => EntityCommentUIResources.EntityCommentCreatedAudit));

    public static readonly AuditLogActionDefinition EntityCommentUpdated =
        AuditLogActionDefinition.Create(
            EntityCommentLog,
            "EntityCommentUpdated",
            FendaVia.Em2s.LocalizableString.FromResource(() => EntityCommentUIResources.EntityCommentUpdatedAudit));

    public static readonly AuditLogActionDefinition EntityCommentDeleted =
        AuditLogActionDefinition.Create(
            EntityCommentLog,
            "EntityCommentDeleted",
            FendaVia.Em2s.LocalizableString.FromResource(() => EntityCommentUIResources.EntityCommentDeletedAudit));
}
