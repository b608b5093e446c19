namespace Lordetro.Em2s.Configuration.Services;

/// <summary>
/// Gives a newly created configuration object the default values of the settings.
/// </summary>
public interface IDefaultValueProcessor
{
    void ApplyDefaultValues(object instance);
}
