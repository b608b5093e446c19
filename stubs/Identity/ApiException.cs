// Stands in for the identity server API client's error: the HTTP status the server answered.
namespace Lordetro.Em2s.Identity.HttpClients;

public class ApiException(int statusCode, string message) : Exception(message)
{
    public int StatusCode { get; } = statusCode;
}
