// Stands in for the client of the model runner server (the outside data-science server, "DSS"): the client contract.
namespace Lordetro.Em2s.Dss.Client;

/// <summary>
/// Runs data-science models on one model runner server. The program calls none of its operations.
/// </summary>
public interface IModelRunnerClient
{
}
