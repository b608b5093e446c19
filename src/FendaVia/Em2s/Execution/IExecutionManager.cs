/*
 * Contract for loading a simulation, starting and stopping it, and raising an event on each state
 * change. The extension method loads with default options.
 */
namespace FendaVia.Em2s.Execution;

public interface IExecutionManager : IDisposable
{
    event EventHandler<ExecutionStateChangedEventArgs>? ExecutionStateChanged;

    IExecutionApplication Application { get; }

    ExecutionStateInfo ExecutionState { get; }

    IExecutionContext? CurrentContext { get; }

    IEntityStore? EntityStore { get; }

    bool IsStarted { get; }

    void LoadSimulation(Simulation simulation, SimulationLoadOptions options);

    void Start();

    void Stop();
}

public static class ExecutionManagerExtensions
{
    public static void LoadSimulation(this IExecutionManager executionManager, Simulation simulation)
    {
        // The default options report no progress and do not force an invalid configuration
        // version.
        executionManager.LoadSimulation(simulation, new SimulationLoadOptions());
    }
}
