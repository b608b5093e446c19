using System.Collections.Generic;

namespace FendaVia.Em2s.Runtime.Configuration;

/// <summary>
/// The result of the creation of initial valid version
/// </summary>
internal class InitialVersionCreationResult
{
    /// <summary>
    /// Indicates whether a new version has been created
    /// </summary>
    public bool WasCreated
    {
        // False whenever versions already existed or the initial version failed validation.
        get; internal set;
    }

    /// <summary>
    /// Indicates whether there are any errors in the created version
    /// </summary>
    public bool HasErrors
    {
        get; internal set;
    }

    /// <summary>
    /// The list of the errors detected in the configuration
    /// </summary>
    public IReadOnlyList<ObjectValidationError> Errors
    {
        // Defaults to empty lists so callers can enumerate them when no errors occurred.
        get; internal set;
    } = new List<ObjectValidationError>();

    /// <summary>
    /// The list of the objects that have errors
    /// </summary>
    public IReadOnlyList<ObjectValidationResults> ObjectsInErrors
    {
        get; internal set;
    } = new List<ObjectValidationResults>();
}
