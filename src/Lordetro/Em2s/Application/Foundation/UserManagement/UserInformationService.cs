using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Nito.AsyncEx;
using FendaVia.Em2s;
using Lordetro.Em2s.Identity.HttpClients;

namespace Lordetro.Em2s.Application.Foundation.UserManagement;

/// <summary>Get information related to users</summary>
internal class UserInformationService : IUserInformationService
{
    private readonly IUsersClient usersClient;
    /// <summary>
    /// Owned by this instance rather than shared, so entries and expiry apply only to this
    /// service's lookups.
    /// </summary>
    private readonly IMemoryCache userInformationMemoryCache;
    private readonly AsyncLock sync;

    public UserInformationService(IOptions<MemoryCacheOptions> memoryCacheOptions, IUsersClient usersClient)
    {
        this.usersClient = usersClient;
        this.userInformationMemoryCache = new MemoryCache(memoryCacheOptions);
        this.sync = new();
    }

    /// <summary>Returns a <see cref="UserInformation"/> object for the given user</summary>
    /// <param name="userName">The name of the user</param>
    /// <param name="cancellationToken">An optional cancellation token if the operation is to be cancelled</param>
    /// <returns>A <see cref="UserInformation"/> object for the given user</returns>
    public async Task<UserInformation> GetInformationAsync(
        string userName,
        CancellationToken cancellationToken = default)
    {
        // Rejects null or blank names before any cache access.
        userName.IsNotNullOrWhiteSpace(nameof(userName));
        
        // try find the user information within out local cache
        if (this.userInformationMemoryCache.TryGetValue(userName, out UserInformation user))
        {
            return user;
        }

        // the user isn't in the cache so call the server
        // lock this region so that only one thread can call it at a time
        using var locker = await this.sync.LockAsync(cancellationToken);

        // if we successfully acquired the lock check the cache again. Another thread may have
        // retrieved the query results already
        if (this.userInformationMemoryCache.TryGetValue(userName, out user))
        {
            return user;
        }

        // A miss loads every user at once, so one round trip fills the cache for all names the
        // service returns.
        var allUsers = await this.usersClient.GetAllAsync(cancellationToken);
        foreach (var identityUser in allUsers)
        {
            // Matching ignores case, but the cache keys below use the service's own casing.
            if (identityUser.UserName.Equals(userName, StringComparison.OrdinalIgnoreCase))
            {
                user = new(identityUser.FirstName, identityUser.LastName);
            }
            
            // Add an element to the cache to remember it
            this.userInformationMemoryCache.Set(
                identityUser.UserName,
                new UserInformation(identityUser.FirstName, identityUser.LastName),
                TimeSpan.FromHours(1));
        }
        
        // if the user doesn't exist we cache the un-existing user so that the server isn't queried every time
        if(user == null)
        {
            // An unknown name is returned with itself as first name and an empty last name.
            user = new UserInformation(userName, string.Empty);

            // Unknown names expire after five minutes, so a user created later shows up within
            // that window.
            this.userInformationMemoryCache.Set(userName, user, TimeSpan.FromMinutes(5));
        }

        return user;
    }
}
