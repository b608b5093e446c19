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

    public IReadOnlyCollection<IdentityUserAccount> Users => users.Values.ToList();

    public IdentityUserAccount? Find(string userName)
    {
        return users.GetValueOrDefault(userName);
    }

    /// <summary>
    /// False when a user of that name already exists.
    /// </summary>
    public bool TryAdd(IdentityUserAccount user)
    {
        return users.TryAdd(user.UserName, user);
    }

    /// <summary>
    /// Replaces the user's account by the changed one; false when there is no such user.
    /// </summary>
    public bool TryUpdate(string userName, Func<IdentityUserAccount, IdentityUserAccount> change)
    {
        while (users.TryGetValue(userName, out var user))
        {
            if (users.TryUpdate(userName, change(user), user))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The account signed in as, or null when the name or the password is wrong.
    /// </summary>
    public IdentityUserAccount? SignIn(string userName, string password)
    {
        return users.TryGetValue(userName, out var user) && user.Password == password ? user : null;
    }
}
