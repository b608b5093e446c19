/*
 * Entity store that keeps no entities itself: lookups are forwarded to the entity service, and the
 * repository and dependency graph are resolved from the service provider on each access. Loading
 * and adding are no-ops and IsLoaded reports true, so callers never trigger a load step. The
 * nested collection supports enumeration and type filtering but not counting or indexing.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Entities;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;

namespace Lordetro.Em2s.Application;

public class StatelessEntityStore : IEntityStore
{
    private readonly IApplicationContext applicationContext;
    private readonly IEntityService entityService;
    private readonly IServiceProvider serviceProvider;
    private readonly StatelessReadOnlyEntitiesCollection internalEntities;
    
    public StatelessEntityStore(IServiceProvider serviceProvider, IEntityService entityService, IApplicationContext applicationContext)
    {
        this.serviceProvider = serviceProvider;
        this.entityService = entityService;
        this.applicationContext = applicationContext;
        internalEntities = new StatelessReadOnlyEntitiesCollection(this.entityService);
    }

    public IReadOnlyEntitiesCollection Entities
    {
        get { return this.internalEntities; }
    }

    public IExecutionRepository ExecutionRepository => serviceProvider.GetRequiredService<IExecutionRepository>();

    public bool IsLoaded
    {
        get { return true; }
    }

    public Simulation Simulation
    {
        get { return applicationContext.Simulation; }
    }

    /// <summary>
    /// Resolves the concrete StatelessTimeSeriesDependencyGraph type, so that type itself must be
    /// registered, not just the interface.
    /// </summary>
    public ITimeSeriesDependencyGraph TimeSeriesDependencyGraph => serviceProvider.GetRequiredService<StatelessTimeSeriesDependencyGraph>();

    /// <summary>
    /// Does nothing; entities are not kept here, so an added entity is visible only if the entity
    /// service already returns it.
    /// </summary>
    public void AddEntity(EntityBase entity)
    {
    }

    public IReadOnlyList<EntityBase> GetEntities(Type type)
    {
        // Rejects types not assignable to IEntityBase before any query; for example,
        // GetEntities(typeof(string)) throws InvalidOperationException with the type name.
        if (!typeof(IEntityBase).IsAssignableFrom(type))
        {
            throw new InvalidOperationException(StringHelper.FormatCurrentUICulture(ExecutionResources.NotEntityBaseType, type.Name));
        }

        // Blocks on the asynchronous query so the synchronous interface can be kept.
        return AsyncHelper.RunSynchronously(() => this.entityService.FindAsync<EntityBase>(type));
    }

    public EntityBase GetEntityById(Guid id)
    {
        return this.entityService.FindById<EntityBase>(id);
    }

    /// <summary>
    /// Ignores both the simulation and the options; Simulation always comes from the application
    /// context instead.
    /// </summary>
    public void Load(Simulation simulation, EntityStoreLoadOptions options)
    {
    }

    public object TryGetService(Type serviceType)
    {
        return this.serviceProvider.GetService(serviceType);
    }

    private class StatelessReadOnlyEntitiesCollection : IReadOnlyEntitiesCollection
    {
        private IEntityService entityService;
        public StatelessReadOnlyEntitiesCollection(IEntityService entityService)
        {
            this.entityService = entityService;
        }

        /// <summary>
        /// Count and the indexer both throw NotSupportedException, so callers may only enumerate or
        /// use OfType.
        /// </summary>
        public int Count
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public EntityBase this[int index]
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public IEnumerator<EntityBase> GetEnumerator()
        {
            // Each enumeration runs a fresh FindSync query, so two passes may see different
            // entities.
            return this.entityService.FindSync<EntityBase>().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public IEnumerable<T> OfType<T>() where T : IEntityBase
        {
            return this.entityService.FindSync<T>();
        }
    }
}
