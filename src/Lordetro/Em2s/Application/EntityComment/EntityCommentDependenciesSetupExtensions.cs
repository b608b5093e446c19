using Microsoft.Extensions.DependencyInjection;

namespace Lordetro.Em2s.Application.EntityComment;

internal static class EntityCommentDependenciesSetupExtensions
{
    /// <summary>
    /// The store of the comments, which AddEntityComment leaves to the program.
    /// </summary>
    public static IServiceCollection AddEntityCommentRepository(this IServiceCollection services)
    {
        return services.AddScoped<IEntityCommentRepository, PostgreSqlEntityCommentRepository>();
    }
}
