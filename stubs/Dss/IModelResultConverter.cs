// Stands in for the client of the model runner server (the outside data-science server, "DSS"): the conversion of model results.
namespace Lordetro.Em2s.Dss.Endpoint.Api.Common.Converters;

/// <summary>
/// Turns what the server answers into the results of a model.
/// </summary>
public interface IModelResultConverter
{
}
