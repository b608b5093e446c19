/*
 * Registers the default-value processor and its handlers as transient services. Handlers are
 * registered against the non-generic base type, so the processor receives all of them as one
 * enumerable.
 */
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s.Runtime;
using Lordetro.Em2s.Configuration.Services;

namespace Lordetro.Em2s.Application.Foundation.Configuration;

internal static class DefaultValueProcessorExtensions
{
    public static void AddConfigurationDefaultValueProcessorMechanism(this RuntimeInitializationContext context)
    {
        context.Services.AddTransient<IDefaultValueProcessor, DefaultValueProcessor>();

        context.Services.RegisterDefaultValueProcessorHandler<ComputeMethodDefaultValueHandler>();
    }

    internal static void RegisterDefaultValueProcessorHandler<TDefaultValueProcessorHandler>(
        this IServiceCollection services)
        where TDefaultValueProcessorHandler : DefaultValueProcessorHandler
    {
        // Each call adds a registration rather than replacing one, so every handler registered
        // this way is injected into the processor.
        services.AddTransient<DefaultValueProcessorHandler, TDefaultValueProcessorHandler>();
    }
}
