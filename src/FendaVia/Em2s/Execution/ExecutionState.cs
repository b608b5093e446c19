/*
 * Describes where the execution manager is in loading and running a simulation. It also holds the
 * simulation concerned, an optional scheduler activity and the latest progress reported in that
 * state. ExecutionStateChangedEventArgs carries one such snapshot to event handlers.
 */
namespace FendaVia.Em2s.Execution;

public enum ExecutionState
{
    NothingLoaded,
    Loading,
    Loaded,
    Starting,
    Started,
    Stopping,
    Stopped
}

public class ExecutionStateInfo
{
    public ExecutionStateInfo(Simulation? simulation, ExecutionState state)
        : this(simulation, state, null)
    {
    }

    public ExecutionStateInfo(Simulation? simulation, ExecutionState state, SchedulerExecutionProgress? schedulerProgress)
    {
        Simulation = simulation;
        State = state;
        SchedulerProgress = schedulerProgress;
        // Progress is bound to this instance. Values reported through it land in ProgressValue and
        // ProgressOperation here and are not carried into another state's info.
        Progress = new StateProgress(this);
    }

    public Simulation? Simulation { get; }

    public ExecutionState State { get; }

    public SchedulerExecutionProgress? SchedulerProgress { get; }

    /// <summary>
    /// Records the last value and operation reported while in this state.
    /// </summary>
    public IProgress Progress { get; }

    public decimal? ProgressValue { get; private set; }

    public string? ProgressOperation { get; private set; }

    public static ExecutionStateInfo CreateNothingLoadedState()
    {
        // This state has no simulation and no scheduler progress.
        return new ExecutionStateInfo(null, ExecutionState.NothingLoaded);
    }

    private sealed class StateProgress(ExecutionStateInfo info) : IProgress
    {
        public void Report(decimal? value, string? operation)
        {
            // A null argument keeps the previous value. For example, Report(0.5, "Reading")
            // followed by Report(null, "Writing") leaves 0.5 and "Writing".
            info.ProgressValue = value ?? info.ProgressValue;
            info.ProgressOperation = operation ?? info.ProgressOperation;
        }
    }
}

public class ExecutionStateChangedEventArgs : EventArgs
{
    public ExecutionStateChangedEventArgs(ExecutionStateInfo executionState)
    {
        ExecutionState = executionState;
    }

    public ExecutionStateInfo ExecutionState { get; }
}
