// Stands in for the client of the model runner server (the outside data-science server, "DSS"): the client's options.
namespace Lordetro.Em2s.Dss.Endpoint.Api.Client;

/// <summary>
/// The program sets none: the server address and key are given to each client it creates.
/// </summary>
public class ModelRunnerClientOptions
{
}
