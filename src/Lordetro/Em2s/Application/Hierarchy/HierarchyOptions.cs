using FendaVia.Em2s.Hierarchies;
using Microsoft.Extensions.DependencyInjection;

namespace Lordetro.Em2s.Application.Hierarchy;

/// <summary>
/// Given to the <c>Features.Hierarchy(...)</c> hook to register hierarchy builders.
/// </summary>
public class HierarchyOptions
{
    private readonly IServiceCollection services;

    internal HierarchyOptions(IServiceCollection services)
    {
        this.services = services;
    }

    /// <summary>
    /// The hierarchy service creates the builder each time it builds the hierarchy the builder
    /// names, from the entities of the current version.
    /// </summary>
    public HierarchyOptions RegisterNamedHierarchyBuilder<TBuilder>() where TBuilder : class, INamedHierarchyBuilder
    {
        services.AddTransient<TBuilder>();
        services.AddSingleton(new HierarchyBuilderRegistration(typeof(TBuilder)));

        return this;
    }
}
