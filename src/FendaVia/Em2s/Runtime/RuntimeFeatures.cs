using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s.Runtime;

/// <summary>
/// The target of the areas' feature hooks, written as extension methods
/// (<c>context.Features.Audit(...)</c>); each hook keeps what it is given in the service
/// collection.
/// </summary>
public class RuntimeFeatures
{
    internal RuntimeFeatures(IServiceCollection services)
    {
        Services = services;
    }

    internal IServiceCollection Services { get; }
}
