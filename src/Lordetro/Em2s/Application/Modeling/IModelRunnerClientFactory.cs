using Lordetro.Em2s.Dss.Client;

namespace Lordetro.Em2s.Application.Modeling;

/// <summary>
/// Creates clients of model runner servers, the outside servers that run data-science models.
/// </summary>
public interface IModelRunnerClientFactory
{
    /// <summary>
    /// A client of the server at <paramref name="url"/>, sending <paramref name="apiKey"/> in the
    /// X-Api-Key header when one is given.
    /// </summary>
    IModelRunnerClient Create(Uri url, string? apiKey = null);
}
