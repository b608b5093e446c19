// Stands in for the identity server's user directory: the users are kept in memory.
using System.Collections.Concurrent;

namespace Lordetro.Em2s.Identity;

/// <summary>
/// User names are matched ignoring case, as sign-in names are.
/// </summary>
public sealed class IdentityUserStore
{
    private readonly ConcurrentDictionary<string, IdentityUserAccount> users = new(StringComparer.OrdinalIgnoreCase);

    public IdentityUserStore(IEnumerable<IdentityUserAccount> users)
    {
        foreach (var user in users)
        {
            this.users[user.UserName] = user;
        }
    }

    /// <summary>
    /// The account signed in as, or null when the name or the password is wrong.
    /// </summary>
    public IdentityUserAccount? SignIn(string userName, string password)
    {
        return users.TryGetValue(userName, out var user) && user.Password == password ? user : null;
    }
}
