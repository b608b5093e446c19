/*
 * Declares one audit log category for users and four user actions belonging to it. Each pairs a
 * fixed key with a localizable resource string for display. Because the fields are static
 * readonly, each definition is created once, during the class's static initialization.
 */
using FendaVia.Em2s;

using Lordetro.Em2s.Application.Audit;

namespace Lordetro.Em2s.Application.Foundation.UserManagement
{
	internal static class UserAuditLogDefinitions
	{
		internal static readonly AuditLogCategory UserLog = AuditLogCategory.Create("UserLog", LocalizableString.FromResource(() => UserResources.Users));

		internal static readonly AuditLogActionDefinition UserAdded = AuditLogActionDefinition.Create(UserLog, "UserAdded", LocalizableString.FromResource(() => UserResources.UserAdded));
		internal static readonly AuditLogActionDefinition UserDeleted = AuditLogActionDefinition.Create(UserLog, "UserDeleted", LocalizableString.FromResource(() => UserResources.UserDeleted));
		internal static readonly AuditLogActionDefinition UserUpdated = AuditLogActionDefinition.Create(UserLog, "UserUpdated", LocalizableString.FromResource(() => UserResources.UserUpdated));
		internal static readonly AuditLogActionDefinition UserPasswordChanged = AuditLogActionDefinition.Create(UserLog, "UserPasswordChanged", LocalizableString.FromResource(() => UserResources.UserPasswordChanged));
	}
}
