/*
 * Sets up the entity comment feature. Its options and services are registered only when the
 * "EntityComment" feature is enabled in configuration, and its audit log action types are
 * registered with the runtime audit feature.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s;
using FendaVia.Em2s.Runtime;
using Lordetro.Em2s.Application.Audit;
using System.Diagnostics.CodeAnalysis;

namespace Lordetro.Em2s.Application.EntityComment
{
    [ExcludeFromCodeCoverage]
    internal static class EntityCommentSetupExtensions
    {
        extension(IServiceCollection services)
        {
            public IServiceCollection AddEntityComment(IConfiguration configuration)
            {
                // When the feature is disabled, neither the comment services nor their options are
                // registered.
                if (configuration.IsFeatureEnabled("EntityComment"))
                {
                    services
                        .Configure<EntityCommentOptions>(configuration.GetSection(EntityCommentOptions.Key))
                        .AddScoped<EntityCommentExporter>()
                        .AddScoped<IEntityCommentService, EntityCommentService>();

                }
                return services;
            }
        }

        extension(RuntimeInitializationContext context)
        {
            // Registers the created, updated and deleted comment actions without checking the
            // feature flag, and returns the same context so calls can be chained.
            public RuntimeInitializationContext RegisterEntityCommentAuditLogTypes()
            {
                context.Features.Audit(options => options
                    .RegisterAuditLogType(EntityCommentAuditLogDefinitions.EntityCommentCreated)
                    .RegisterAuditLogType(EntityCommentAuditLogDefinitions.EntityCommentUpdated)
                    .RegisterAuditLogType(EntityCommentAuditLogDefinitions.EntityCommentDeleted));
                return context;
            }
        }
    }
}
