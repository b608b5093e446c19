/*
 * Describes an audit category by key and localizable display name. The private constructor means
 * Create is the only way to build one. Create rejects a null display name and a null, empty or
 * blank key.
 */
using System.Globalization;
using FendaVia.Em2s;

namespace Lordetro.Em2s.Application.Audit
{
    public class AuditLogCategory
    {
        private readonly LocalizableString displayName;

        private AuditLogCategory(string key, LocalizableString displayName)
        {
            Key = key;
            this.displayName = displayName;
        }

        public string Key { get; }

        /// <summary>
        /// Translated on each read, in the current UI culture.
        /// </summary>
        public string DisplayName => displayName.GetValue(CultureInfo.CurrentUICulture);

        public static AuditLogCategory Create(string key, LocalizableString displayName)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(key, nameof(key));
            ValidationHelper.IsNotNull(displayName, nameof(displayName));

            return new AuditLogCategory(key, displayName);
        }
    }
}
