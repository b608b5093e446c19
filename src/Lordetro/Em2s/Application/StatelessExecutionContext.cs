/*
 * Execution context whose members are looked up from the service provider on every access. The
 * exception is Simulation, which is read once from the simulation manager's default when the
 * context is built.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using System.Diagnostics.CodeAnalysis;

namespace Lordetro.Em2s.Application;

[ExcludeFromCodeCoverage]
internal class StatelessExecutionContext : IExecutionContext
{
    private readonly IServiceProvider serviceProvider;
    public StatelessExecutionContext(IServiceProvider serviceProvider)
    {
        this.serviceProvider = serviceProvider;
        // Captured here only: if the default simulation is later updated, this instance keeps
        // returning the one from construction time.
        this.Simulation = this.serviceProvider.GetRequiredService<ISimulationManager>().GetDefault();
    }

    public IExecutionApplication Application => serviceProvider.GetRequiredService<IExecutionApplication>();

    public Simulation Simulation { get; }

    public IEntityStore EntityStore => serviceProvider.GetRequiredService<IEntityStore>();

    public IExecutionManager ExecutionManager => serviceProvider.GetRequiredService<IExecutionManager>();

    public IExecutionRepository ExecutionRepository => serviceProvider.GetRequiredService<IExecutionRepository>();

    public IScheduler Scheduler => serviceProvider.GetRequiredService<IScheduler>();

    public IComputeManager ComputeManager => serviceProvider.GetRequiredService<IComputeManager>();

    public ITimeService TimeService => serviceProvider.GetRequiredService<ITimeService>();

    public IServiceProvider ServiceProvider => this.serviceProvider;

    public object TryGetService(Type serviceType)
    {
        return serviceProvider.GetService(serviceType);
    }
}
