using FendaVia.Em2s;

namespace Lordetro.Em2s.Configuration.Services;

/// <summary>
/// What a version application is asked for: the version (null for the open one), the progress to
/// report to and the user asking.
/// </summary>
public class ConfigurationVersionApplicationContext
{
    private const string DefaultUserName = "system";

    public int? VersionId { get; init; }

    public IProgress? Progress { get; init; }

    public ConfigurationUser? User { get; init; }

    public string GetUsernameOrDefault()
    {
        return User?.UserName ?? DefaultUserName;
    }
}
