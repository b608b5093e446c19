/*
 * Maps the runtime's Status to a health result. Operational and Maintenance are Healthy, Starting
 * and Stopping are Degraded, and Created, Stopped and Faulted are Unhealthy. Any other value is
 * also Unhealthy, and the unhealthy and degraded messages include the status name.
 */
using Microsoft.Extensions.Diagnostics.HealthChecks;

namespace FendaVia.Em2s.Runtime;

/// <summary>
/// Health check for the EM2S Runtime.
/// </summary>
internal class Em2sRuntimeHealthCheck : IHealthCheck
{
    private readonly IEm2sRuntime runtime;

    public Em2sRuntimeHealthCheck(IEm2sRuntime runtime)
    {
        this.runtime = runtime;
    }

    /// <summary>
    /// Checks the health async.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    public Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
    {
        switch (runtime.Status)
        {
            case RuntimeStatus.Created:
            case RuntimeStatus.Stopped:
            case RuntimeStatus.Faulted:
                return Task.FromResult(HealthCheckResult.Unhealthy("The EM2S Runtime status is: " + runtime.Status.ToString()));

            case RuntimeStatus.Operational:
                return Task.FromResult(HealthCheckResult.Healthy("The EM2S runtime is up and running"));

            case RuntimeStatus.Starting:
            case RuntimeStatus.Stopping:
                return Task.FromResult(HealthCheckResult.Degraded("The EM2S Runtime is currently " + runtime.Status.ToString()));

            // Maintenance counts as Healthy, so a runtime whose version failed validation still
            // passes this check.
            case RuntimeStatus.Maintenance:
                return Task.FromResult(HealthCheckResult.Healthy("The EM2S runtime is in maintenance mode"));

            // This catches status values added later, so they report Unhealthy instead of failing
            // the check.
            default:
                return Task.FromResult(HealthCheckResult.Unhealthy("Unhandled EM2S Runtime status: " + runtime.Status.ToString()));
        }
    }
}
