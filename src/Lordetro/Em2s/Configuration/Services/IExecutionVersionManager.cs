using Lordetro.Em2s.Configuration.Common;

namespace Lordetro.Em2s.Configuration.Services;

/// <summary>
/// Applies a configuration version to the running application.
/// </summary>
public interface IExecutionVersionManager
{
    Task<ConfigurationVersionValidationResultsDto> ApplyAsync(ConfigurationVersionApplicationContext context);
}
