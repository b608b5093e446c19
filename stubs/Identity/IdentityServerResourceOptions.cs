// Stands in for the identity server client's settings of the application it serves.
namespace Lordetro.Em2s.Identity;

public class IdentityServerResourceOptions
{
    /// <summary>
    /// The application's name on the identity server (setting Identity:ApplicationName).
    /// </summary>
    public string? ApplicationName { get; set; }
}
