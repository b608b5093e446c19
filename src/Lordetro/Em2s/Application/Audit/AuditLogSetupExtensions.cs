/*
 * Registers the audit log service as transient and a shared AuditLogActionRegistrations instance;
 * TryAddSingleton keeps any registrations object added earlier.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Lordetro.Em2s.Application.Audit
{
    internal static class AuditLogSetupExtensions
    {
        public static IServiceCollection AddAuditLog(this IServiceCollection services)
        {
            services.AddTransient<IAuditLogService, AuditLogService>();
            services.TryAddSingleton(new AuditLogActionRegistrations());

            return services;
        }
    }
}
