namespace Lordetro.Em2s.Application.Authorization;

/// <summary>
/// The platform's profiles.
/// </summary>
public enum DefaultProfileDefinitions
{
    /// <summary>
    /// Enters time series data by hand.
    /// </summary>
    Operator,

    /// <summary>
    /// Also manages the users of the node.
    /// </summary>
    Manager,
}
