using FendaVia.Em2s;
using FendaVia.Em2s.Execution;

namespace Em2s.Tests;

/// <summary>
/// An execution context of the given version that only hands out services; the scheduler and the
/// compute manager need no more of it.
/// </summary>
internal sealed class TestExecutionContext(IServiceProvider serviceProvider, int versionId) : IExecutionContext
{
    public IServiceProvider ServiceProvider => serviceProvider;

    public Simulation Simulation { get; } = new() { Id = versionId, Name = "simulation", VersionId = versionId };

    public IEntityStore EntityStore => throw new NotSupportedException();

    public IExecutionManager ExecutionManager => throw new NotSupportedException();

    public IExecutionApplication Application => throw new NotSupportedException();

    public IExecutionRepository ExecutionRepository => throw new NotSupportedException();

    public IComputeManager ComputeManager => throw new NotSupportedException();

    public IScheduler Scheduler => throw new NotSupportedException();

    public ITimeService TimeService => throw new NotSupportedException();

    public object? TryGetService(Type serviceType) => serviceProvider.GetService(serviceType);
}
