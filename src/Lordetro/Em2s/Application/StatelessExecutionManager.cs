/*
 * Execution manager that only tracks a state record and raises ExecutionStateChanged on every
 * change; it runs nothing itself. LoadSimulation sets Loaded with the given simulation. Start and
 * Stop keep the current simulation and set Started or Stopped with a matching progress label.
 */
using FendaVia.Em2s.Execution;

namespace Lordetro.Em2s.Application;

internal sealed class StatelessExecutionManager : IExecutionManager, IDisposable
{
    private readonly IServiceProvider serviceProvider;
    private ExecutionStateInfo executionState;

    public StatelessExecutionManager(IServiceProvider serviceProvider)
    {
        this.serviceProvider = serviceProvider;
        this.executionState = ExecutionStateInfo.CreateNothingLoadedState();
    }

    public event EventHandler<ExecutionStateChangedEventArgs> ExecutionStateChanged;

    public IExecutionApplication Application => serviceProvider.GetRequiredService<IExecutionApplication>();

    public IExecutionContext CurrentContext => serviceProvider.GetRequiredService<IExecutionContext>();

    public IEntityStore EntityStore => serviceProvider.GetRequiredService<IEntityStore>();

    public ExecutionStateInfo ExecutionState
    {
        get
        {
            return this.executionState;
        }

        // Every assignment raises the event, even when the new state matches the old one; for
        // example, two Start calls raise it twice.
        private set
        {
            this.executionState = value;
            this.OnExecutionStateChanged();
        }
    }

    /// <summary>
    /// Reports true in every state, including before any simulation is loaded and after Stop.
    /// </summary>
    public bool IsStarted => true;

    public void Dispose()
    {
    }

    public void LoadSimulation(Simulation simulation, SimulationLoadOptions? options)
    {
        // The load options are not used.
        this.ExecutionState = new ExecutionStateInfo(simulation, FendaVia.Em2s.Execution.ExecutionState.Loaded);
    }

    public void Start()
    {
        this.ExecutionState = new ExecutionStateInfo(this.ExecutionState.Simulation, FendaVia.Em2s.Execution.ExecutionState.Started, new SchedulerExecutionProgress("Running"));
    }

    public void Stop()
    {
        this.ExecutionState = new ExecutionStateInfo(this.ExecutionState.Simulation, FendaVia.Em2s.Execution.ExecutionState.Stopped, new SchedulerExecutionProgress("Stopped"));
    }

    private void OnExecutionStateChanged()
    {
        this.ExecutionStateChanged?.Invoke(this, new ExecutionStateChangedEventArgs(this.ExecutionState));
    }
}
