namespace FendaVia.Em2s.Execution;

/// <summary>
/// What a started simulation runs with: its store, scheduler, compute manager and services.
/// </summary>
public interface IExecutionContext : IEm2sServiceProvider
{
    IEntityStore EntityStore { get; }

    IExecutionManager ExecutionManager { get; }

    IExecutionApplication Application { get; }

    IServiceProvider ServiceProvider { get; }

    Simulation Simulation { get; }

    IExecutionRepository ExecutionRepository { get; }

    IComputeManager ComputeManager { get; }

    IScheduler Scheduler { get; }

    ITimeService TimeService { get; }
}
