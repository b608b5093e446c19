/*
 * Manages configuration versions in PostgreSQL, where at most one version is open at a time,
 * marked by a null end_date. Creating a version inserts its row and copies the entities of the
 * most recently closed version in one transaction; closing first fills in missing singleton
 * entities, then validates every entity, and stamps the end date only when no errors were found.
 * Entity reads and writes go through repositories from the factory, while version rows are read
 * and updated directly. Default values are applied to new singleton entities only when a default
 * value processor was supplied.
 */
using System.Collections;
using System.ComponentModel.DataAnnotations;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Linq;
using Lordetro.Em2s.Configuration.Services;
using Npgsql;

namespace FendaVia.Em2s.Configuration;

internal sealed class ConfigurationVersionManager : IConfigurationVersionManager
{
    /// <summary>
    /// The column order here matches the ordinals ReadVersions reads, so adding or moving a column
    /// means changing both.
    /// </summary>
    private const string SelectVersions = "SELECT id, name, description, start_date, end_date, last_validation_time FROM configuration_version";

    /// <summary>
    /// Returned when validation is skipped or when no version is open, so callers get an empty
    /// result.
    /// </summary>
    private static readonly ConfigurationVersionValidationResults NoValidationResults = new([], []);

    private readonly ConfigurationDatabase database;
    private readonly IConfigurationRepositoriesFactory repositoriesFactory;
    private readonly ITimeService timeService;
    private readonly ExecutionApplicationConfiguration executionConfiguration;
    private readonly IDefaultValueProcessor? defaultValueProcessor;

    public ConfigurationVersionManager(ConfigurationDatabase database, IConfigurationRepositoriesFactory repositoriesFactory, ITimeService timeService, ExecutionApplicationConfiguration executionConfiguration,
        IDefaultValueProcessor? defaultValueProcessor = null)
    {
        this.database = database;
        this.repositoriesFactory = repositoriesFactory;
        this.timeService = timeService;
        this.executionConfiguration = executionConfiguration;
        this.defaultValueProcessor = defaultValueProcessor;
    }

    public ConfigurationVersion[] Get(ConfigurationVersionCriteria criteria)
    {
        ValidationHelper.IsNotNull(criteria, nameof(criteria));

        using NpgsqlConnection connection = database.Open();
        using NpgsqlCommand command = new(SelectVersions + (criteria.VersionId is null ? "" : " WHERE id = @id") + " ORDER BY id", connection);

        // Without a version id every version is returned, ordered by id.
        if (criteria.VersionId is int id)
        {
            command.Parameters.AddWithValue("id", id);
        }

        return ReadVersions(command);
    }

    public ConfigurationVersion? GetCurrent()
    {
        using NpgsqlConnection connection = database.Open();

        return GetCurrent(connection, null);
    }

    /// <summary>
    /// The new version starts from the entities of the latest closed version.
    /// </summary>
    public void Create(ConfigurationVersion version)
    {
        ValidationHelper.IsNotNull(version, nameof(version));

        using NpgsqlConnection connection = database.Open();
        using NpgsqlTransaction transaction = connection.BeginTransaction();

        // The unique index on open versions also refuses a concurrent second one; this check
        // gives the clear message.
        if (GetCurrent(connection, transaction) is { } current)
        {
            throw new InvalidOperationException($"The configuration version {current.Id} ({current.Name}) is still open: close it before creating another one.");
        }

        // The end date is left null, which makes the new row the open version.
        using (NpgsqlCommand insert = new("""
            INSERT INTO configuration_version (name, description, start_date)
            VALUES (@name, @description, @startDate) RETURNING id
            """, connection, transaction))
        {
            insert.Parameters.AddWithValue("name", version.Name);
            insert.Parameters.AddWithValue("description", NpgsqlTypes.NpgsqlDbType.Text, (object?)version.Description ?? DBNull.Value);
            insert.Parameters.AddWithValue("startDate", NpgsqlTypes.NpgsqlDbType.TimestampTz, (object?)version.StartDate ?? DBNull.Value);
            // The id generated by the database is written back to the caller's object.
            version.Id = (int)insert.ExecuteScalar()!;
        }

        // The source is the closed version with the latest end date, the higher id breaking ties;
        // when none has been closed the subquery yields NULL, version_id = NULL matches nothing,
        // and the new version starts empty.
        using (NpgsqlCommand copy = new("""
            INSERT INTO configuration_entity (version_id, id, type_name, data)
            SELECT @versionId, id, type_name, data FROM configuration_entity
            WHERE version_id = (SELECT id FROM configuration_version WHERE end_date IS NOT NULL ORDER BY end_date DESC, id DESC LIMIT 1)
            """, connection, transaction))
        {
            copy.Parameters.AddWithValue("versionId", version.Id);
            copy.ExecuteNonQuery();
        }

        // Without this commit, disposing the transaction rolls back both the insert and the copy.
        transaction.Commit();
    }

    /// <summary>
    /// Gives the open version one entity of each singleton entity type it does not hold yet.
    /// </summary>
    public void AutoConfigure(AutoConfigurationOptions options)
    {
        ValidationHelper.IsNotNull(options, nameof(options));

        // Throws when every version is closed, since only the open version accepts writes.
        ConfigurationVersion version = GetCurrent() ?? throw new InvalidOperationException("No configuration version is open.");

        using IConfigurationRepository repository = repositoriesFactory.CreateConfigurationRepository(version);
        var entities = repository.Get(new ObjectCriteria()).Cast<EntityBase>().ToList();
        // A type counts as present when any entity is an instance of it, so an entity of a derived
        // type also satisfies it.
        var missing = executionConfiguration.SingletonEntityTypes
            .Where(type => !entities.Any(type.IsInstanceOfType))
            .Select(type =>
            {
                // Activator.CreateInstance needs a public parameterless constructor on each
                // singleton type.
                var entity = (EntityBase)Activator.CreateInstance(type)!;
                entity.Id = Guid.NewGuid();
                // A fresh visited set per entity; within one walk each object is processed once,
                // even when reached twice or through a cycle.
                ApplyDefaultValues(entity, new HashSet<object>(ReferenceEqualityComparer.Instance));
                return entity;
            })
            .ToList();

        // The store keeps whole entities, so there are no unchanged parts to skip: saving an
        // entity again rewrites it from its current type, which gives the properties a type has
        // gained since the entity was stored their default values.
        repository.Save(options.ForceSaveAllEntities ? entities.Concat(missing) : missing);
    }

    /// <summary>
    /// Gives the new object and every object it holds (its series, their compute methods, ...)
    /// the default values of the settings.
    /// </summary>
    private void ApplyDefaultValues(object instance, HashSet<object> visited)
    {
        // Framework objects other than collections (types, delegates, ...) hold no configuration.
        bool isFrameworkObject = instance.GetType().Namespace?.StartsWith("System", StringComparison.Ordinal) == true && instance is not IEnumerable;

        // Stops at a missing processor, strings, value types, framework objects and anything
        // already visited; visited.Add comes last so only objects that will be walked are
        // recorded.
        if (defaultValueProcessor is null || instance is string || instance.GetType().IsValueType || isFrameworkObject || !visited.Add(instance))
        {
            return;
        }

        defaultValueProcessor.ApplyDefaultValues(instance);

        // Collections are walked through their items, other objects through every property that
        // takes no index, since an indexer cannot be read without arguments.
        IEnumerable<object?> held = instance is IEnumerable items
            ? items.Cast<object?>()
            : ReflectionHelper.GetProperties(instance.GetType())
                              .Where(property => property.GetIndexParameters().Length == 0)
                              .Select(property => property.GetValue(instance));

        // The values are read in full before any recursion, so the walk goes over what the object
        // held once its own defaults were applied.
        foreach (object? value in held.ToList())
        {
            if (value is not null)
            {
                ApplyDefaultValues(value, visited);
            }
        }
    }

    public ConfigurationVersionValidationResults? CloseCurrent(ConfigurationVersionClosingOptions options)
    {
        ValidationHelper.IsNotNull(options, nameof(options));

        ConfigurationVersion? version = GetCurrent();

        // No open version means nothing to close, reported as null.
        if (version is null)
        {
            return null;
        }

        // Auto-configuration saves into the version before validation, so the added singleton
        // entities are validated too.
        if (!options.DisableAutoConfiguration)
        {
            AutoConfigure(new AutoConfigurationOptions());
        }

        ConfigurationVersionValidationResults results = NoValidationResults;

        if (!options.SkipValidation)
        {
            results = Validate(version, options.Progress ?? Progress.None);

            // With errors the version stays open and the results go back to the caller.
            if (results.HasErrors)
            {
                return results;
            }
        }

        using NpgsqlConnection connection = database.Open();
        using NpgsqlCommand command = new("UPDATE configuration_version SET end_date = @now"
            + (options.SkipValidation ? "" : ", last_validation_time = @now")
            + " WHERE id = @id AND end_date IS NULL", connection);
        command.Parameters.AddWithValue("now", timeService.GetCurrentUtcTime());
        command.Parameters.AddWithValue("id", version.Id);
        // The end_date IS NULL condition leaves a version closed in the meantime unchanged.
        command.ExecuteNonQuery();

        return results;
    }

    public ConfigurationVersionValidationResults CloseCurrentVersionWithoutValidationAndAutoConfiguration()
    {
        // Turns the null of having no open version into empty results.
        return CloseCurrent(new ConfigurationVersionClosingOptions { SkipValidation = true, DisableAutoConfiguration = true }) ?? NoValidationResults;
    }

    private static ConfigurationVersion? GetCurrent(NpgsqlConnection connection, NpgsqlTransaction? transaction)
    {
        using NpgsqlCommand command = new(SelectVersions + " WHERE end_date IS NULL", connection, transaction);

        // SingleOrDefault gives null with no open version and throws if more than one row is open.
        return ReadVersions(command).SingleOrDefault();
    }

    private static ConfigurationVersion[] ReadVersions(NpgsqlCommand command)
    {
        var versions = new List<ConfigurationVersion>();

        using NpgsqlDataReader reader = command.ExecuteReader();

        while (reader.Read())
        {
            // A NULL description or date column becomes a null property; the name goes through the
            // constructor, which rejects a blank one.
            versions.Add(new ConfigurationVersion(reader.GetString(1))
            {
                Id = reader.GetInt32(0),
                Description = reader.IsDBNull(2) ? null : reader.GetString(2),
                StartDate = reader.IsDBNull(3) ? null : reader.GetDateTime(3),
                EndDate = reader.IsDBNull(4) ? null : reader.GetDateTime(4),
                LastValidationTime = reader.IsDBNull(5) ? null : reader.GetDateTime(5)
            });
        }

        return versions.ToArray();
    }

    /// <summary>
    /// Every entity of the version, embedded ones included: its data annotations, then its own
    /// OnValidate. The references are first resolved against the version's entities, as a store
    /// resolves them, so each entity sees those it points at.
    /// </summary>
    private ConfigurationVersionValidationResults Validate(ConfigurationVersion version, IProgress progress)
    {
        using IConfigurationRepository repository = repositoriesFactory.CreateConfigurationRepository(version);
        var entities = repository.Get(new ObjectCriteria())
            .FlattenEmbeddedEntities(ConfigurationPersistableObjectVisitorContext.Instance)
            .Cast<EntityBase>()
            .ToList();
        // Every entity is added before any reference is resolved, so a reference resolves whatever
        // order the entities come in.
        var entitySet = new ReadOnlyEntitySet(executionConfiguration);
        entities.ForEach(entitySet.Add);
        entities.ForEach(entity => entity.ResolveReferences(entitySet));
        var objectsResults = new List<ObjectValidationResults>();

        for (int i = 0; i < entities.Count; i++)
        {
            // Reported before each entity, as its index out of the total.
            progress.Report(i, entities.Count, "Validating the configuration version");

            EntityBase entity = entities[i];
            var annotationResults = new List<ValidationResult>();
            // validateAllProperties checks every annotated property, not only Required ones;
            // failures are collected rather than thrown.
            Validator.TryValidateObject(entity, new ValidationContext(entity), annotationResults, validateAllProperties: true);

            // Annotation messages seed the context, so entity.Validate adds its own errors after
            // them.
            var context = new ObjectValidationContext(annotationResults.Select(r => r.ErrorMessage));
            entity.Validate(context);

            // Only entities with errors are listed; an unnamed entity is listed under its type
            // name.
            if (context.Errors.Count > 0)
            {
                objectsResults.Add(new ObjectValidationResults(entity.Id, entity.Name ?? entity.GetType().Name, context.Errors));
            }
        }

        progress.Report(1);

        return new ConfigurationVersionValidationResults(objectsResults, []);
    }
}
