/*
 * Registers the storage and helper services the audit log service resolves.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using FendaVia.Em2s.Runtime;
using Lordetro.Em2s.Application.Foundation.Audit;
using Lordetro.Em2s.Application.Web.API.Settings;

namespace Lordetro.Em2s.Application.Audit
{
    internal static class AuditLogDependenciesSetupExtensions
    {
        /// <summary>
        /// What AuditLogService needs beside AddAuditLog and the runtime's registrations
        /// (ITimeService, IHttpContextAccessor, Em2sRuntimeOptions).
        /// </summary>
        public static IServiceCollection AddAuditLogDependencies(this IServiceCollection services)
        {
            // TryAdd keeps any registration made earlier. The factory wraps the provider that
            // resolves this service.
            services.TryAddSingleton<IRootServiceProvider>(provider => new RootServiceProvider(provider));
            services.TryAddSingleton<WebApplicationTimeService>();
            // AddScoped gives one repository per scope. Unlike the TryAdd calls, calling it again
            // adds another registration, and the last one is used when a single repository is
            // resolved.
            services.AddScoped<IAuditLogRepository, PostgreSqlAuditLogRepository>();

            return services;
        }
    }
}
