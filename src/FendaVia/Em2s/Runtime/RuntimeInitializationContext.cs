using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s.Runtime;

/// <summary>
/// What the areas' setup is given at the start: the service collection, the configuration and the
/// features, which the areas extend with their own hooks (Audit, ...).
/// </summary>
public class RuntimeInitializationContext
{
    public RuntimeInitializationContext(IServiceCollection services, IConfiguration configuration)
    {
        ValidationHelper.IsNotNull(services, nameof(services));
        ValidationHelper.IsNotNull(configuration, nameof(configuration));

        Services = services;
        Configuration = configuration;
        Features = new RuntimeFeatures(services);
    }

    public IServiceCollection Services { get; }

    public IConfiguration Configuration { get; }

    public RuntimeFeatures Features { get; }
}
