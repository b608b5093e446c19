/*
 * Pairs a reflected property with the localizable display name from its
 * LocalizableDisplayNameAttribute, searched with inheritance. The name is null when the attribute
 * is absent. Time series descriptors take their display name from it.
 */
namespace Lordetro.Em2s.Application.Foundation.Hierarchy;

using FendaVia.Em2s;
using FendaVia.Em2s.Entities;
using System.Reflection;

internal class PropertyInfoDescriptor
{
    internal PropertyInfoDescriptor(PropertyInfo propertyInfo)
    {
        PropertyInfo = propertyInfo;

        var localizedNameAttribute = propertyInfo.GetCustomAttribute<LocalizableDisplayNameAttribute>(true);

        PropertyLocalizableDisplayName = localizedNameAttribute?.LocalizableDisplayName;
    }

    public PropertyInfo PropertyInfo { get; }

    public LocalizableString PropertyLocalizableDisplayName { get; }
}
