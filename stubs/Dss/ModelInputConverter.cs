// Stands in for the client of the model runner server (the outside data-science server, "DSS"): its default input conversion.
namespace Lordetro.Em2s.Dss.Endpoint.Api.Common.Converters;

public class ModelInputConverter : IModelInputConverter
{
}
