using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System.Diagnostics.CodeAnalysis;

namespace FendaVia.Em2s.Runtime;

/// <summary>
/// Hosted BackgroundService for EM2S.
/// </summary>
/// <seealso cref="BackgroundService" />
[ExcludeFromCodeCoverage]
public class Em2sHostedService : BackgroundService
{
    private readonly IEm2sRuntime em2sRuntime;
    private readonly ILogger<Em2sHostedService> logger;
    private readonly IServiceProvider serviceProvider;

    /// <summary>
    /// Initializes a new instance of the <see cref="Em2sHostedService"/> class.
    /// </summary>
    /// <param name="em2sRuntime">The em2s runtime.</param>
    public Em2sHostedService(IEm2sRuntime em2sRuntime, ILogger<Em2sHostedService> logger, IServiceProvider serviceProvider)
    {
        this.em2sRuntime = em2sRuntime;
        this.serviceProvider = serviceProvider;
        this.logger = logger;
    }

    /// <summary>
    /// The base class cancels and awaits ExecuteAsync first, so startup work has ended or been
    /// cancelled before the runtime shuts its modules down.
    /// </summary>
    public override async Task StopAsync(CancellationToken cancellationToken)
    {
        await base.StopAsync(cancellationToken).ConfigureAwait(false);
        await em2sRuntime.StopAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// This method is called when the <see cref="T:Microsoft.Extensions.Hosting.IHostedService">IHostedService</see> starts. The implementation should return a task that represents
    /// the lifetime of the long running operation(s) being performed.
    /// </summary>
    /// <param name="stoppingToken">Triggered when <see cref="M:Microsoft.Extensions.Hosting.IHostedService.StopAsync(System.Threading.CancellationToken)">StopAsync</see> is called.</param>
    /// <returns>
    /// A <see cref="T:System.Threading.Tasks.Task">Task</see> that represents the long running operations.
    /// </returns>
    /// <remarks>
    /// See <see href="https://docs.microsoft.com/dotnet/core/extensions/workers">Worker Services in .NET</see> for implementation guidelines.
    /// </remarks>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Yielding first lets the host finish starting the other hosted services instead of
        // blocking on the synchronous start of the startup tasks.
        await Task.Yield();

        // Startup tasks must complete before the runtime starts; a task that rethrows ends
        // ExecuteAsync, and the runtime is then never started.
        await RunStartupTasksAsync(stoppingToken);

        await em2sRuntime.StartAsync(stoppingToken);
    }

    private async Task RunStartupTasksAsync(CancellationToken cancellationToken = default)
    {
        // Tasks run in ascending Order; the ordering is stable, so tasks with equal Order keep
        // their registration order.
        var startupTasks = serviceProvider.GetRequiredService<IEnumerable<IStartupTask>>().OrderBy(t => t.Order);

        foreach (var startupTask in startupTasks)
        {
            logger.LogInformation("Running startup task {TaskName}", startupTask.Name);
            try
            {
                // Cancellation is checked before each task, so a cancelled host skips the
                // remaining tasks without starting the runtime's work on them.
                if (cancellationToken.IsCancellationRequested)
                {
                    logger.LogWarning("Startup tasks cancelled");
                    return;
                }

                await startupTask.ExecuteAsync(cancellationToken);

                logger.LogInformation("Startup task {TaskName} ended", startupTask.Name);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "An error occured while executing the startup task {TaskName}", startupTask.Name);

                // Failing tasks are only logged and skipped unless they ask for the exception to
                // be rethrown.
                if (startupTask.RethrowException)
                {
                    throw;
                }
            }
        }
    }
}
