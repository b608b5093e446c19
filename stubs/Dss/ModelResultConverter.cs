// Stands in for the client of the model runner server (the outside data-science server, "DSS"): its default result conversion.
namespace Lordetro.Em2s.Dss.Endpoint.Api.Common.Converters;

public class ModelResultConverter : IModelResultConverter
{
}
