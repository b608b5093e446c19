namespace FendaVia.Em2s.Hierarchies;

/// <summary>
/// The names of the platform's hierarchies.
/// </summary>
public static class DefaultHierarchyDefinitions
{
    /// <summary>
    /// Every entity with its time series.
    /// </summary>
    public const string WorkspaceHierarchy = "Workspace";

    /// <summary>
    /// The entities of the root and navigation types only.
    /// </summary>
    public const string NavigationHierarchy = "Navigation";

    /// <summary>
    /// The navigation hierarchy, on which users are given profiles.
    /// </summary>
    public const string UserManagementHierarchy = "UserManagement";
}
