// Stands in for the client of the model runner server (the outside data-science server, "DSS"): the HTTP client.
using Lordetro.Em2s.Dss.Client;
using Lordetro.Em2s.Dss.Endpoint.Api.Common.Converters;
using Microsoft.Extensions.Options;

namespace Lordetro.Em2s.Dss.Endpoint.Api.Client;

/// <summary>
/// Talks to the server through the HTTP client it is given, whose base address and headers the
/// creator has set.
/// </summary>
public class ModelRunnerClient : IModelRunnerClient
{
    public ModelRunnerClient(IOptionsMonitor<ModelRunnerClientOptions> options, HttpClient httpClient, IModelInputConverter inputConverter, IModelResultConverter resultConverter)
    {
        ArgumentNullException.ThrowIfNull(options);
        ArgumentNullException.ThrowIfNull(httpClient);
        ArgumentNullException.ThrowIfNull(inputConverter);
        ArgumentNullException.ThrowIfNull(resultConverter);
    }
}
