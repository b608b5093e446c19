/*
 * Context objects handed to services and modules at each step of a simulation's life: loading,
 * loaded, starting, started and closing. Each one holds what its step needs. The starting context
 * is the exception: the callees fill its ScheduledTasks list. The loading, loaded and starting
 * classes implement the service-facing interfaces, so the same instance can go to both services
 * and modules. The started and closing contexts have no service interface.
 */
namespace FendaVia.Em2s.Execution;

public interface IExecutionApplicationServiceLoadingContext
{
    IExecutionApplication Application { get; }

    Simulation Simulation { get; }

    ReadOnlyEntitySet Entities { get; }
}

public interface IExecutionApplicationServiceLoadedContext
{
    IExecutionApplication Application { get; }

    Simulation Simulation { get; }
}

public interface IExecutionApplicationServiceStartingContext
{
    IExecutionApplication Application { get; }

    Simulation Simulation { get; }

    ICollection<ScheduledTaskDefinition> ScheduledTasks { get; }
}

public class ExecutionApplicationLoadingContext(IExecutionApplication application, Simulation simulation, ReadOnlyEntitySet entities)
    : IExecutionApplicationServiceLoadingContext
{
    public IExecutionApplication Application { get; } = application;

    public Simulation Simulation { get; } = simulation;

    /// <summary>
    /// Of all the contexts, only the loading one exposes the entity set.
    /// </summary>
    public ReadOnlyEntitySet Entities { get; } = entities;
}

public class ExecutionApplicationLoadedContext(IExecutionApplication application, Simulation simulation)
    : IExecutionApplicationServiceLoadedContext
{
    public IExecutionApplication Application { get; } = application;

    public Simulation Simulation { get; } = simulation;
}

/// <summary>
/// Services and modules add the tasks to schedule for the simulation being started.
/// </summary>
public class ExecutionApplicationStartingContext(IExecutionApplication application, Simulation simulation)
    : IExecutionApplicationServiceStartingContext
{
    public IExecutionApplication Application { get; } = application;

    public Simulation Simulation { get; } = simulation;

    /// <summary>
    /// Each context gets a new empty list, so tasks added during one start are not carried into
    /// another. The list is a plain List with no synchronization.
    /// </summary>
    public ICollection<ScheduledTaskDefinition> ScheduledTasks { get; } = new List<ScheduledTaskDefinition>();
}

public class ExecutionApplicationModuleStartedContext(IExecutionApplication application, Simulation simulation)
{
    public IExecutionApplication Application { get; } = application;

    public Simulation Simulation { get; } = simulation;
}

public class ExecutionApplicationClosingContext(IExecutionApplication application)
{
    /// <summary>
    /// The closing context carries only the application, with no simulation.
    /// </summary>
    public IExecutionApplication Application { get; } = application;
}
