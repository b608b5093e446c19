using FendaVia.Em2s;

namespace Lordetro.Em2s.Configuration.Common;

/// <summary>
/// The validation results a version application hands back.
/// </summary>
public class ConfigurationVersionValidationResultsDto(ConfigurationVersionValidationResults results)
    : ConfigurationVersionValidationResultsInternal(results);
