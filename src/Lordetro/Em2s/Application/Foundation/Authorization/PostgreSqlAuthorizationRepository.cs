/*
 * Stores custom profiles, users' roles and users' node profiles in three PostgreSQL tables, and
 * each call opens and disposes its own connection from the configuration database. Writes go
 * through ExecuteAsync and reads through ReadAsync, and both build their command with Command from
 * name and value pairs, so arrays passed as values become PostgreSQL array parameters for ANY,
 * cardinality and unnest. The Set methods replace a user's whole set by deleting its rows and
 * inserting the given ones in the same command. The GetAll methods group the flat rows into
 * per-user dictionaries.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using Lordetro.Em2s.Application.Authorization;
using Npgsql;

namespace Lordetro.Em2s.Application.Foundation.Authorization;

/// <summary>
/// Keeps the custom profiles in the table user_defined_profile, the users' roles in user_role and
/// their profiles on nodes in user_node_profile (one row per node and profile), of the platform's
/// PostgreSQL database. Users are keyed by their name as given.
/// </summary>
internal sealed class PostgreSqlAuthorizationRepository(ConfigurationDatabase database) : IAuthorizationRepository
{
    public async Task CreateProfileAsync(UserDefinedProfile profile)
    {
        ValidationHelper.IsNotNull(profile, nameof(profile));

        // Permissions are copied to an array so they are sent as a PostgreSQL text array.
        await ExecuteAsync("INSERT INTO user_defined_profile (id, display_name, permissions) VALUES (@id, @displayName, @permissions)",
            ("id", profile.Id), ("displayName", profile.DisplayName), ("permissions", profile.Permissions.ToArray()));
    }

    public async Task UpdateProfileAsync(UserDefinedProfile profile)
    {
        ValidationHelper.IsNotNull(profile, nameof(profile));

        // An unknown id updates no row and raises no error, since the affected count is discarded
        // here.
        await ExecuteAsync("UPDATE user_defined_profile SET display_name = @displayName, permissions = @permissions WHERE id = @id",
            ("id", profile.Id), ("displayName", profile.DisplayName), ("permissions", profile.Permissions.ToArray()));
    }

    /// <summary>
    /// The EXISTS guard means holdings of a name with no custom profile row stay untouched when the
    /// id is unknown; both statements see the table as it was before the command.
    /// </summary>
    public async Task<bool> DeleteProfileAsync(string profileId)
    {
        // The users' holdings of the profile go with it; the count is that of the profile deleted.
        return await ExecuteAsync("""
            WITH held AS (DELETE FROM user_node_profile WHERE profile = @id AND EXISTS (SELECT 1 FROM user_defined_profile WHERE id = @id))
            DELETE FROM user_defined_profile WHERE id = @id
            """, ("id", profileId)) > 0;
    }

    public async Task<UserDefinedProfile?> GetProfileAsync(string profileId)
    {
        // An unknown id gives an empty list and so null.
        return (await GetProfilesAsync(new UserDefinedProfileQuery { Ids = [profileId] })).SingleOrDefault();
    }

    /// <summary>
    /// No id asked for gives every profile.
    /// </summary>
    public async Task<IReadOnlyCollection<UserDefinedProfile>> GetProfilesAsync(UserDefinedProfileQuery query)
    {
        ValidationHelper.IsNotNull(query, nameof(query));

        // With Ids ["a", "b"] only those rows come back, ordered by display name, not in the order
        // they were asked for.
        return await ReadAsync("SELECT id, display_name, permissions FROM user_defined_profile WHERE cardinality(@ids) = 0 OR id = ANY(@ids) ORDER BY display_name",
            reader => new UserDefinedProfile { Id = reader.GetString(0), DisplayName = reader.GetString(1), Permissions = reader.GetFieldValue<string[]>(2) },
            ("ids", query.Ids.ToArray()));
    }

    public async Task<IReadOnlyDictionary<string, HierarchyNodeProfileAssociation[]>> GetAllUserEntityProfilesAsync()
    {
        // Ordering by user, node and profile makes GroupBy, which keeps first-seen order, yield
        // each user's nodes in node order and each node's profiles in name order.
        var rows = await ReadAsync("SELECT user_name, node_id, profile FROM user_node_profile ORDER BY user_name, node_id, profile",
            reader => (User: reader.GetString(0), Node: reader.GetGuid(1), Profile: reader.GetString(2)));

        return rows.GroupBy(row => row.User).ToDictionary(user => user.Key, user => ToAssociations(user.Select(row => (row.Node, row.Profile))));
    }

    public async Task<IReadOnlyDictionary<string, string[]>> GetAllUserRolesAsync()
    {
        var rows = await ReadAsync("SELECT user_name, role FROM user_role ORDER BY user_name, role",
            reader => (User: reader.GetString(0), Role: reader.GetString(1)));

        return rows.GroupBy(row => row.User).ToDictionary(user => user.Key, user => user.Select(row => row.Role).ToArray());
    }

    public async Task<HierarchyNodeProfileAssociation[]> GetUserEntityProfilesAsync(string userId)
    {
        // A user with no rows gets an empty array, not null.
        return ToAssociations(await ReadAsync("SELECT node_id, profile FROM user_node_profile WHERE user_name = @user ORDER BY node_id, profile",
            reader => (reader.GetGuid(0), reader.GetString(1)), ("user", userId)));
    }

    public async Task<string[]> GetUserRolesAsync(string userId)
    {
        return (await ReadAsync("SELECT role FROM user_role WHERE user_name = @user ORDER BY role", reader => reader.GetString(0), ("user", userId))).ToArray();
    }

    public async Task SetUserEntityProfilesAsync(string userId, params HierarchyNodeProfileAssociation[] entityProfiles)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(userId, nameof(userId));

        // Flattens each association into one pair per profile; for example, node N with profiles
        // [a, b] gives (N, a) and (N, b), sent as two parallel arrays that unnest pairs back up by
        // position.
        var rows = entityProfiles.SelectMany(association => association.Profiles.Select(profile => (association.NodeId, profile))).ToArray();

        // The delete runs first, so an empty list clears the user; ON CONFLICT DO NOTHING skips
        // any row that would break a unique constraint instead of failing the command.
        await ExecuteAsync("""
            DELETE FROM user_node_profile WHERE user_name = @user;
            INSERT INTO user_node_profile (user_name, node_id, profile)
            SELECT @user, node_id, profile FROM unnest(@nodes, @profiles) AS given(node_id, profile) ON CONFLICT DO NOTHING
            """,
            ("user", userId), ("nodes", rows.Select(row => row.NodeId).ToArray()), ("profiles", rows.Select(row => row.profile).ToArray()));
    }

    public async Task SetUserRolesAsync(string userId, params string[] roles)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(userId, nameof(userId));

        // This uses the same replace-all pattern as node profiles, so an empty roles array leaves
        // the user with no role.
        await ExecuteAsync("""
            DELETE FROM user_role WHERE user_name = @user;
            INSERT INTO user_role (user_name, role) SELECT @user, role FROM unnest(@roles) AS given(role) ON CONFLICT DO NOTHING
            """,
            ("user", userId), ("roles", roles));
    }

    /// <summary>
    /// Keeps the order of the rows: nodes in first-seen order, each with its profiles in row order.
    /// </summary>
    private static HierarchyNodeProfileAssociation[] ToAssociations(IEnumerable<(Guid Node, string Profile)> rows)
    {
        return rows.GroupBy(row => row.Node).Select(node => new HierarchyNodeProfileAssociation(node.Key, node.Select(row => row.Profile).ToArray())).ToArray();
    }

    /// <summary>
    /// The statements run in one transaction, as a single command does.
    /// </summary>
    private async Task<int> ExecuteAsync(string sql, params (string Name, object Value)[] parameters)
    {
        await using var connection = database.Open();
        await using var command = Command(connection, sql, parameters);

        // Returns the affected-row count, which DeleteProfileAsync uses to tell whether the
        // profile existed.
        return await command.ExecuteNonQueryAsync();
    }

    private async Task<List<T>> ReadAsync<T>(string sql, Func<NpgsqlDataReader, T> read, params (string Name, object Value)[] parameters)
    {
        await using var connection = database.Open();
        await using var command = Command(connection, sql, parameters);
        // The whole result is buffered into a list before returning, because the reader and the
        // connection are disposed with this method.
        await using var reader = await command.ExecuteReaderAsync();
        var rows = new List<T>();

        while (await reader.ReadAsync())
        {
            rows.Add(read(reader));
        }

        return rows;
    }

    private static NpgsqlCommand Command(NpgsqlConnection connection, string sql, (string Name, object Value)[] parameters)
    {
        NpgsqlCommand command = new(sql, connection);

        foreach (var (name, value) in parameters)
        {
            // AddWithValue infers the PostgreSQL type from the value, so string[] becomes text[]
            // and Guid[] becomes uuid[], which the ANY and unnest calls rely on.
            command.Parameters.AddWithValue(name, value);
        }

        return command;
    }
}
