namespace FendaVia.Em2s.Execution;

/// <summary>
/// What a running workflow sees: its progress, its cancellation and the services of the
/// execution context it runs in.
/// </summary>
public interface ITaskExecutionContext : IEm2sServiceProvider
{
    IProgress Progress { get; }

    CancellationToken CancellationToken { get; }

    IEntityStore EntityStore { get; }

    ITimeService TimeService { get; }

    IExecutionContext ExecutionContext { get; }
}
