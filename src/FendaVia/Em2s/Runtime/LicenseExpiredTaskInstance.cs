using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.Runtime;

/// <summary>
/// Stands for a run refused because the licence has expired: it is Canceled from the start and
/// never runs.
/// </summary>
internal sealed class LicenseExpiredTaskInstance : ITaskInstance
{
    public LicenseExpiredTaskInstance(IExecutionContext executionContext, TaskDefinition task, int id)
    {
        ExecutionContext = executionContext;
        Task = task;
        Id = id;
    }

    public int Id { get; }

    public TaskInstanceStatus Status => TaskInstanceStatus.Canceled;

    public TaskDefinition Task { get; }

    public TimeSpan? Duration => null;

    public IExecutionContext ExecutionContext { get; }

    public void Cancel()
    {
    }

    public bool Wait(TimeSpan timeout, bool rethrowFailure)
    {
        return true;
    }
}
