// Stands in for the identity server API client of the server's administration.
namespace Lordetro.Em2s.Identity.HttpClients;

public interface IAdministrationClient
{
    Task<OverviewInfo> GetOverviewAsync();
}
