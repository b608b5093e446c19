using Lordetro.Em2s.Application.Modeling;
using Lordetro.Em2s.Dss.Endpoint.Api.Common.Converters;

namespace Lordetro.Em2s.Application.Foundation.DataScience;

internal static class DataScienceSetupExtensions
{
    /// <summary>
    /// Registers the factory of model runner clients, on the program's HTTP client factory.
    /// </summary>
    public static IServiceCollection AddModelRunnerClientFactory(this IServiceCollection services)
    {
        services.AddHttpClient();
        services.AddSingleton<IModelInputConverter, ModelInputConverter>();
        services.AddSingleton<IModelResultConverter, ModelResultConverter>();
        services.AddSingleton<IModelRunnerClientFactory, ModelRunnerClientFactory>();
        return services;
    }
}
