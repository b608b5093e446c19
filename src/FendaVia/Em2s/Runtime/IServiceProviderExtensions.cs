/*
 * Provides four forms of one helper: a synchronous one with a result, and asynchronous ones with
 * one or two services, with or without a result.
 */
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s.Runtime;

/// <summary>
/// Each call creates a scope of the root container, resolves the service in it, runs the work and
/// disposes the scope once the work has ended.
/// </summary>
public static class IServiceProviderExtensions
{
    public static TResult RunUnderServiceScope<TService, TResult>(this IRootServiceProvider rootServiceProvider, Func<TService, TResult> action)
        where TService : notnull
    {
        // The scope is disposed as soon as action returns, so the service must not be kept or used
        // afterwards, not even through the returned result.
        using var scope = rootServiceProvider.CreateScope();

        // GetRequiredService throws when the service is not registered, and the scope is still
        // disposed because of using.
        return action(scope.ServiceProvider.GetRequiredService<TService>());
    }

    public static async Task<TResult> RunUnderServiceScopeAsync<TService1, TService2, TResult>(this IRootServiceProvider rootServiceProvider, Func<TService1, TService2, Task<TResult>> action)
        where TService1 : notnull
        where TService2 : notnull
    {
        // Both services come from the same scope, so a scoped registration requested as both gets
        // one shared instance.
        await using var scope = rootServiceProvider.CreateAsyncScope();

        return await action(scope.ServiceProvider.GetRequiredService<TService1>(), scope.ServiceProvider.GetRequiredService<TService2>());
    }

    public static async Task<TResult> RunUnderServiceScopeAsync<TService, TResult>(this IRootServiceProvider rootServiceProvider, Func<TService, Task<TResult>> action)
        where TService : notnull
    {
        await using var scope = rootServiceProvider.CreateAsyncScope();

        // Awaiting inside the await using keeps the scope alive until the work completes;
        // returning the task without awaiting it would dispose the scope while the work still
        // runs.
        return await action(scope.ServiceProvider.GetRequiredService<TService>());
    }

    public static async Task RunUnderServiceScopeAsync<TService>(this IRootServiceProvider rootServiceProvider, Func<TService, Task> action)
        where TService : notnull
    {
        await using var scope = rootServiceProvider.CreateAsyncScope();

        await action(scope.ServiceProvider.GetRequiredService<TService>());
    }
}
