using FendaVia.Em2s.Execution;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Lordetro.Em2s.Application.Scheduler;

/// <summary>
/// The tasks registered through the scheduler feature, added to the tasks the runtime schedules
/// when a version starts.
/// </summary>
internal sealed class ScheduledTaskRegistrations : IExecutionApplicationService
{
    private readonly List<ScheduledTaskDefinition> definitions = new();

    /// <summary>
    /// The one instance of the service collection, registered with the execution application
    /// services on first use.
    /// </summary>
    public static ScheduledTaskRegistrations Get(IServiceCollection services)
    {
        if (services.FirstOrDefault(descriptor => descriptor.ServiceType == typeof(ScheduledTaskRegistrations))?.ImplementationInstance
            is ScheduledTaskRegistrations registrations)
        {
            return registrations;
        }

        registrations = new ScheduledTaskRegistrations();
        services.AddSingleton(registrations);
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IExecutionApplicationService>(registrations));

        return registrations;
    }

    public void Add(ScheduledTaskDefinition definition)
    {
        definitions.Add(definition);
    }

    public void Loading(IExecutionApplicationServiceLoadingContext context)
    {
    }

    public void Loaded(IExecutionApplicationServiceLoadedContext context)
    {
    }

    public void Starting(IExecutionApplicationServiceStartingContext context)
    {
        foreach (ScheduledTaskDefinition definition in definitions)
        {
            context.ScheduledTasks.Add(definition);
        }
    }
}
