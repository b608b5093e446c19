using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s.Runtime;

/// <summary>
/// Each call creates a scope of the root container, resolves the service in it, runs the work and
/// disposes the scope once the work has ended.
/// </summary>
public static class IServiceProviderExtensions
{
    public static async Task<TResult> RunUnderServiceScopeAsync<TService, TResult>(this IRootServiceProvider rootServiceProvider, Func<TService, Task<TResult>> action)
        where TService : notnull
    {
        await using var scope = rootServiceProvider.CreateAsyncScope();

        return await action(scope.ServiceProvider.GetRequiredService<TService>());
    }

    public static async Task RunUnderServiceScopeAsync<TService>(this IRootServiceProvider rootServiceProvider, Func<TService, Task> action)
        where TService : notnull
    {
        await using var scope = rootServiceProvider.CreateAsyncScope();

        await action(scope.ServiceProvider.GetRequiredService<TService>());
    }
}
