namespace FendaVia.Em2s.Runtime.Configuration;

/// <summary>
/// Configures the behavior of the runtime ExecutionManager
/// </summary>
public class ExecutionOptions
{
    /// <summary>
    /// Indicates whether the execution persistable is always filled. False by default
    /// </summary>
    public bool AlwaysFillExecutionPersistable { get; set; }

    /// <summary>
    /// Indicates whether the scheduled tasks are disabled. False by default
    /// </summary>
    public bool DisableScheduledTasks { get; set; }

    /// <summary>
    /// Bypass duplicated entity members discovery in workspace hierarchy. False by default
    /// </summary>
    public bool BypassEntityMembersDiscoveryInWorkspaceHierarchy { get; set; }
}
