namespace FendaVia.Em2s.Execution;

public interface ITaskInstance
{
    int Id { get; }

    TaskInstanceStatus Status { get; }

    TaskDefinition Task { get; }

    TimeSpan? Duration { get; }

    IExecutionContext ExecutionContext { get; }

    void Cancel();

    /// <summary>
    /// Waits for the instance to end; TimeSpan.MaxValue waits without limit. Returns false on
    /// timeout. With <paramref name="rethrowFailure"/>, a failed workflow's exception is thrown.
    /// </summary>
    bool Wait(TimeSpan timeout, bool rethrowFailure);
}
