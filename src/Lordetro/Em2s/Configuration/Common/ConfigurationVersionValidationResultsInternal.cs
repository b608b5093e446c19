using FendaVia.Em2s;

namespace Lordetro.Em2s.Configuration.Common;

/// <summary>
/// The configuration tool's form of a version's validation results.
/// </summary>
public class ConfigurationVersionValidationResultsInternal
{
    private readonly IReadOnlyList<ObjectValidationResults> objectsResults;
    private readonly IReadOnlyList<ObjectValidationError> errors;

    public ConfigurationVersionValidationResultsInternal(ConfigurationVersionValidationResults results)
    {
        ValidationHelper.IsNotNull(results, nameof(results));

        objectsResults = results.ObjectsResults;
        errors = results.Errors;
    }

    /// <summary>
    /// The results as the platform's services return them.
    /// </summary>
    public ConfigurationVersionValidationResults ToServiceObject()
    {
        return new ConfigurationVersionValidationResults(objectsResults, errors);
    }
}
