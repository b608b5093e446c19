using Microsoft.Extensions.DependencyInjection;

namespace Lordetro.Em2s.Application.Audit
{
    internal static class AuditLogSetupExtensions
    {
        public static IServiceCollection AddAuditLog(this IServiceCollection services)
        {
            services.AddTransient<IAuditLogService, AuditLogService>();
            // One shared registration list, which feature setup such as
            // RegisterEntityCommentAuditLogTypes fills in.
            services.AddSingleton(new AuditLogActionRegistrations());

            return services;
        }
    }
}
