/*
 * Carries the outcome of validating a configuration version: errors about the version as a whole,
 * plus each object's own errors; HasErrors and HasWarnings look through both.
 */
namespace FendaVia.Em2s;

public class ConfigurationVersionValidationResults
{
    public ConfigurationVersionValidationResults(IReadOnlyList<ObjectValidationResults> objectsResults, IReadOnlyList<ObjectValidationError> errors)
    {
        ValidationHelper.IsNotNull(objectsResults, nameof(objectsResults));
        ValidationHelper.IsNotNull(errors, nameof(errors));

        ObjectsResults = objectsResults;
        Errors = errors;
    }

    public IReadOnlyList<ObjectValidationResults> ObjectsResults { get; }

    public IReadOnlyList<ObjectValidationError> Errors { get; }

    /// <summary>
    /// One Error in any object's list makes this true even when Errors is empty; warnings alone
    /// leave it false.
    /// </summary>
    public bool HasErrors => AllErrors.Any(e => e.Type == ObjectValidationErrorType.Error);

    public bool HasWarnings => AllErrors.Any(e => e.Type == ObjectValidationErrorType.Warning);

    /// <summary>
    /// Both lists are walked again on each read; an object whose Errors is null counts as having
    /// none.
    /// </summary>
    private IEnumerable<ObjectValidationError> AllErrors => Errors.Concat(ObjectsResults.SelectMany(o => o.Errors ?? []));
}

public class ObjectValidationResults
{
    public ObjectValidationResults(Guid objectId, string objectName, IEnumerable<ObjectValidationError>? errors)
    {
        ObjectId = objectId;
        ObjectName = objectName;
        Errors = errors;
    }

    public Guid ObjectId { get; }

    public string ObjectName { get; }

    public IEnumerable<ObjectValidationError>? Errors { get; }
}

public class ObjectValidationError
{
    public ObjectValidationError(ObjectValidationErrorType type, string? message)
    {
        Type = type;
        Message = message;
    }

    public ObjectValidationErrorType Type { get; }

    public string? Message { get; }

    /// <summary>
    /// The number of errors this entry stands for; more than one when it sums up several.
    /// </summary>
    public int TotalNbError { get; init; } = 1;
}

public enum ObjectValidationErrorType
{
    Error,
    Warning
}
