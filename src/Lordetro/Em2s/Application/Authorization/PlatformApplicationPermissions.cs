using FendaVia.Em2s;

namespace Lordetro.Em2s.Application.Authorization;

public static class PlatformApplicationPermissions
{
    /// <summary>
    /// Lets a user edit the configuration; the runtime treats its holders as configuration
    /// administrators.
    /// </summary>
    public static readonly ApplicationPermission AccessConfiguratorInEdition =
        new(nameof(AccessConfiguratorInEdition), LocalizableString.FromString("Access the configurator in edition"));
}
