// Stands in for the client of the model runner server (the outside data-science server, "DSS"): the conversion of model inputs.
namespace Lordetro.Em2s.Dss.Endpoint.Api.Common.Converters;

/// <summary>
/// Turns the inputs of a model into what the server reads.
/// </summary>
public interface IModelInputConverter
{
}
