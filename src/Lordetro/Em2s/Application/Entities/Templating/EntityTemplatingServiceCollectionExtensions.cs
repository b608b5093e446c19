/*
 * Registers the template metadata provider as a singleton, so its merged metadata cache is shared
 * for the application's lifetime.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Lordetro.Em2s.Application.Entities.Templating
{
    public static class EntityTemplatingServiceCollectionExtensions
    {
        public static IServiceCollection AddEntityTemplating(this IServiceCollection services)
        {
            services.AddSingleton<IEntityTemplateMetadataProvider, EntityTemplateMetadataProvider>();
            return services;
        }
    }
}
