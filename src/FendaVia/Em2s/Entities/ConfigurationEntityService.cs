using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Linq;
using FendaVia.Em2s.Runtime.VersionScope;

namespace FendaVia.Em2s.Entities;

/// <summary>
/// Reads the entities of the current version from the configuration store (its cache when
/// enabled) on every call. Each read makes new objects, embedded entities flattened out and
/// references resolved among them; the entities are not initialized as a loaded store does.
/// </summary>
internal sealed class ConfigurationEntityService : IEntityService
{
    private readonly IRuntimeCurrentVersionManager currentVersionManager;
    private readonly IConfigurationVersionManager versionManager;
    private readonly IConfigurationRepositoriesFactory repositoriesFactory;
    private readonly ExecutionApplicationConfiguration configuration;
    private readonly IExecutionApplication application;

    public ConfigurationEntityService(IRuntimeCurrentVersionManager currentVersionManager, IConfigurationVersionManager versionManager,
        IConfigurationRepositoriesFactory repositoriesFactory, ExecutionApplicationConfiguration configuration, IExecutionApplication application)
    {
        this.currentVersionManager = currentVersionManager;
        this.versionManager = versionManager;
        this.repositoriesFactory = repositoriesFactory;
        this.configuration = configuration;
        this.application = application;
    }

    public IEnumerable<T> FindSync<T>() where T : IEntityBase
    {
        return LoadEntities().OfType<T>();
    }

    /// <summary>
    /// The entities of the query's types (any type when none is given) whose parent is the query's
    /// parent, or which have no parent when the query names none.
    /// </summary>
    public IEnumerable<T> FindSync<T>(EntitiesHierarchyQuery query)
    {
        ValidationHelper.IsNotNull(query, nameof(query));

        return LoadEntities()
            .Where(entity => entity.ParentReference?.Id == query.ParentEntityId)
            .Where(entity => query.EntityTypes.Count == 0 || query.EntityTypes.Any(type => type.IsInstanceOfType(entity)))
            .OfType<T>()
            .ToArray();
    }

    public IReadOnlyList<T> FindSync<T>(IEntityQuery<T> query)
    {
        ValidationHelper.IsNotNull(query, nameof(query));

        return query.Select(LoadEntities()).ToArray();
    }

    public Task<IReadOnlyList<T>> FindAsync<T>(Type type)
    {
        ValidationHelper.IsNotNull(type, nameof(type));

        return Task.FromResult<IReadOnlyList<T>>(LoadEntities().GetAll(type).Cast<T>().ToArray());
    }

    public T FindById<T>(Guid id)
    {
        return LoadEntities().TryGet(id) is T entity ? entity : default!;
    }

    private ReadOnlyEntitySet LoadEntities()
    {
        int versionId = currentVersionManager.GetCurrentVersion()
            ?? throw new InvalidOperationException("No configuration version is current.");
        ConfigurationVersion version = versionManager.Get(new ConfigurationVersionCriteria { VersionId = versionId }).Single();
        var entities = new ReadOnlyEntitySet(configuration);

        using (IConfigurationRepository repository = repositoriesFactory.CreateConfigurationRepository(version))
        {
            foreach (EntityBase entity in repository.Get(new ObjectCriteria())
                         .FlattenEmbeddedEntities(ConfigurationPersistableObjectVisitorContext.Instance)
                         .Cast<EntityBase>())
            {
                entity.SetServiceProvider(application);
                entities.Add(entity);
            }
        }

        foreach (EntityBase entity in entities)
        {
            foreach (var property in EntityReflectionHelpers.GetProperties(entity.GetType()))
            {
                if (property.GetValue(entity) is IResolvableEntityReference reference)
                {
                    reference.Resolve(entities);
                }
            }
        }

        return entities;
    }
}
