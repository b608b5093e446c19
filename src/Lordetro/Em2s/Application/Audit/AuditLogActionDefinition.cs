/*
 * Describes one kind of audit action: its category, a key and a localizable display name. The
 * constructor is private, so Create is the only way to build one. Create rejects a null category,
 * a null display name and a null, empty or blank key.
 */
using System.Globalization;
using FendaVia.Em2s;

namespace Lordetro.Em2s.Application.Audit
{
    public class AuditLogActionDefinition
    {
        /// <summary>
        /// Kept untranslated so that each read of DisplayName can resolve it in the culture current
        /// at that moment.
        /// </summary>
        private readonly LocalizableString displayName;

        private AuditLogActionDefinition(AuditLogCategory category, string key, LocalizableString displayName)
        {
            Category = category;
            Key = key;
            this.displayName = displayName;
        }

        public AuditLogCategory Category { get; }

        public string Key { get; }

        /// <summary>
        /// Translated on each read, in the current UI culture. It is a format string whose
        /// placeholders take the entry's parameters.
        /// </summary>
        public string DisplayName => displayName.GetValue(CultureInfo.CurrentUICulture);

        public static AuditLogActionDefinition Create(AuditLogCategory category, string key, LocalizableString displayName)
        {
            ValidationHelper.IsNotNull(category, nameof(category));
            ValidationHelper.IsNotNullOrWhiteSpace(key, nameof(key));
            ValidationHelper.IsNotNull(displayName, nameof(displayName));

            return new AuditLogActionDefinition(category, key, displayName);
        }
    }
}
