/*
 * Holds the entities of one loaded simulation and answers lookups and criteria queries over them.
 * Load resets the store by disposing the previous execution repository and every disposable
 * entity. It then reads the entities of the simulation's configuration version from a
 * configuration repository, notifies the service and module managers, and initializes the entities
 * in parallel. Finally it builds the time series dependency graph and initializes each time series
 * with its sources from that graph. Most public members first reject a disposed or unloaded store,
 * and the execution repository is created lazily on first access. Find turns an ObjectCriteria
 * into a chain of LINQ filters, recursing into nested reference criteria.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Linq;
using FendaVia.Em2s.Runtime.Configuration;
using FendaVia.Em2s.TimeSeries;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Reflection;

namespace FendaVia.Em2s.Runtime
{
    internal sealed class RuntimeEntityStore : IRuntimeEntityStore, IEntityStore, IEm2sServiceProvider, IRuntimeDisposable
    {
        /// <summary>
        /// Built with the parameterless constructor, so its application, options, logger and entity
        /// set stay unset; it is never loaded, so members gated on IsLoaded throw
        /// InvalidOperationException.
        /// </summary>
        public static readonly IEntityStore FaultedEntityStore = new RuntimeEntityStore();

        private readonly IExecutionApplication application;
        private readonly IOptions<RuntimeEntityStoreOptions> entityStoreOptions;
        private readonly IOptions<DgmlOptions> dgmlOptions;

        /// <summary>
        /// Guards only the lazy creation of executionRepository in the ExecutionRepository getter.
        /// </summary>
        private readonly object executionRepositoryLock = new object();
        private readonly ILogger<RuntimeEntityStore> logger;

        /// <summary>
        /// Replaced with a fresh set on every Load; the constructor's set only serves lookups and
        /// DisposeResources before the first load.
        /// </summary>
        private ReadOnlyEntitySet entitiesCollection;
        private IExecutionRepository executionRepository;

        private ITimeSeriesDependencyGraph timeSeriesDependencyGraph;

        /// <summary>
        /// Set false at the start of Load and true once the dependency graph exists, before time
        /// series are initialized.
        /// </summary>
        private bool isLoaded;
        private Simulation simulation;

        /// <summary>
        /// entityStoreOptions may be left as default, in which case Load applies no entity type
        /// filter; the DGML options and logger come from the application's services.
        /// </summary>
        public RuntimeEntityStore(IExecutionApplication application, IOptions<RuntimeEntityStoreOptions> entityStoreOptions = default)
        {
            ValidationHelper.IsNotNull(application, nameof(application));

            this.application = application;

            this.entityStoreOptions = entityStoreOptions;

            entitiesCollection = new ReadOnlyEntitySet(application.GetService<ExecutionApplicationConfiguration>());

            dgmlOptions = application.GetService<IOptions<DgmlOptions>>();
            logger = application.GetService<ILogger<RuntimeEntityStore>>();
        }

        private RuntimeEntityStore()
        {
        }

        /// <summary>
        /// Also throws ObjectDisposedException after disposal, so every member that checks IsLoaded
        /// checks disposal as well.
        /// </summary>
        public bool IsLoaded
        {
            get
            {
                CheckObjectState();

                return isLoaded;
            }
        }

        public Simulation Simulation
        {
            get
            {
                CheckObjectState();

                return simulation;
            }
        }

        public IReadOnlyEntitiesCollection Entities
        {
            get
            {
                CheckObjectState();

                if (!IsLoaded)
                {
                    throw new InvalidOperationException(CoreResources.EntitiesNotLoaded);
                }

                return entitiesCollection;
            }
        }

        public IExecutionRepository ExecutionRepository
        {
            get
            {
                CheckObjectState();

                if (!IsLoaded)
                {
                    throw new InvalidOperationException(CoreResources.EntitiesNotLoaded);
                }

                // Double-checked creation: once the repository exists it is returned without
                // locking, and the re-check inside the lock makes concurrent first callers share
                // one repository built for the current simulation.
                if (executionRepository is not null)
                {
                    return executionRepository;
                }

                lock (executionRepositoryLock)
                {
                    if (executionRepository is null)
                    {
                        // DisposeResources nulls this field on each Load, so the first access
                        // after a reload builds a repository for the new simulation.
                        executionRepository = application.RepositoriesFactory.CreateExecutionRepository(simulation);
                    }
                }

                return executionRepository;
            }
        }

        public ITimeSeriesDependencyGraph TimeSeriesDependencyGraph
        {
            get
            {
                CheckObjectState();

                if (!IsLoaded)
                {
                    throw new InvalidOperationException(CoreResources.EntitiesNotLoaded);
                }

                return timeSeriesDependencyGraph;
            }
        }

        /// <summary>
        /// Only Dispose sets this; once true, CheckObjectState throws ObjectDisposedException.
        /// </summary>
        internal bool IsDisposed
        {
            get;
            private set;
        }

        public void AddEntity(EntityBase entity)
        {
            ValidationHelper.IsNotNull(entity, nameof(entity));

            CheckObjectState();

            if (!IsLoaded)
            {
                throw new InvalidOperationException(CoreResources.EntitiesNotLoaded);
            }

            // Adding an entity whose Id is already in the set throws and leaves the existing entry
            // in place.
            if (entitiesCollection.TryGet(entity.Id) is not null)
            {
                throw new InvalidOperationException(StringHelper.FormatCurrentCulture(ExecutionResources.UnableToAddEntityInEntityStore, entity.Id));
            }

            entitiesCollection.Add(entity);
        }

        /// <summary>
        /// Performs no disposal or load check; before the first Load it searches the empty set
        /// built by the constructor, and a missing Id gives whatever TryGet returns, which
        /// AddEntity treats as null.
        /// </summary>
        public EntityBase GetEntityById(Guid id)
        {
            return entitiesCollection.TryGet(id);
        }

        /// <summary>
        /// Accepts any type assignable to IEntityBase, interfaces included; any other type throws
        /// before the set is queried.
        /// </summary>
        public IReadOnlyList<EntityBase> GetEntities(Type type)
        {
            if (!typeof(IEntityBase).IsAssignableFrom(type))
            {
                throw new InvalidOperationException(StringHelper.FormatCurrentUICulture(ExecutionResources.NotEntityBaseType, type.Name));
            }

            return entitiesCollection.GetAll(type);
        }

        /// <summary>
        /// Services are reachable only once a Load has marked the store loaded.
        /// </summary>
        public object TryGetService(Type serviceType)
        {
            CheckObjectState();

            if (!IsLoaded)
            {
                throw new InvalidOperationException(ExecutionResources.NoSimulationLoaded);
            }

            return application.TryGetService(serviceType);
        }

        public void Load(Simulation simulation, EntityStoreLoadOptions options)
        {
            ValidationHelper.IsNotNull(simulation, nameof(simulation));
            ValidationHelper.IsNotNull(options, nameof(options));

            CheckObjectState();

            // Cleared first so that if any later step throws, the load-gated members refuse access
            // instead of exposing a half-built set.
            isLoaded = false;

            // Runs before the new set replaces the old one, so the previous simulation's
            // repository and disposable entities are released; on the first load it runs over the
            // constructor's empty set.
            DisposeResources();

            logger.LogInformation("Load entities of the simulation (Id: {SimulationId}, Configuration Version: {ConfigurationVersionId})", simulation.Id, simulation.VersionId);

            this.simulation = simulation;

            IList<TimeSeriesBase> timeSeriesCollection = new List<TimeSeriesBase>();

            entitiesCollection = new ReadOnlyEntitySet(application.GetService<ExecutionApplicationConfiguration>());

            ConfigurationVersionCriteria configurationVersionCriteria = new ConfigurationVersionCriteria { VersionId = simulation.VersionId };

            // Single throws unless exactly one configuration version matches the simulation's
            // VersionId.
            ConfigurationVersion configurationVersion = application.ConfigurationVersionManager.Get(configurationVersionCriteria).Single();

            // A version with no LastValidationTime has never been validated and is rejected unless
            // the caller forces it.
            if (!configurationVersion.LastValidationTime.HasValue && !options.ForceInvalidConfigurationVersion)
            {
                throw new InvalidOperationException(StringHelper.FormatInstalledUICulture(ExecutionResources.UnableToLoadSimulationOfInvalidConfigurationVersion,
                    simulation.Name,
                    configurationVersion.Name,
                    configurationVersion.Id,
                    simulation.Id));
            }

            // One sub-progress per phase: loading, entity initialization, graph building and time
            // series initialization.
            ProgressAggregator progressAggregator = new ProgressAggregator(options.Progress);

            IProgress loadEntitiesProgress = progressAggregator.CreateSubProgress();
            IProgress entitiesInit = progressAggregator.CreateSubProgress();
            IProgress timeSeriesDependencyGraphInit = progressAggregator.CreateSubProgress();
            IProgress timeSeriesInit = progressAggregator.CreateSubProgress();

            Stopwatch stopwatch = Stopwatch.StartNew();

            // Every phase runs inside this block, so the configuration repository stays open until
            // the time series are initialized.
            using (IConfigurationRepository configurationRepository = application.RepositoriesFactory.CreateConfigurationRepository(configurationVersion))
            {
                loadEntitiesProgress.Report(0, ExecutionUIResources.EntityStoreLoadingEntities);

                ObjectCriteria entityCriteria = new ObjectCriteria();

                // A missing or empty list means no type filter, so every entity of the
                // configuration version is loaded.
                ICollection<Type> entityTypesToLoad = entityStoreOptions?.Value?.EntityTypesToLoad;

                if (entityTypesToLoad is not null && entityTypesToLoad.Count > 0)
                {
                    entityCriteria.Types.AddRange(entityStoreOptions.Value.EntityTypesToLoad);
                }

                // Embedded entities are flattened into the sequence so they are added and
                // initialized like top-level ones; the cast throws for any item that is not an
                // EntityBase.
                foreach (EntityBase entity in configurationRepository.Get(entityCriteria)
                    .FlattenEmbeddedEntities(ConfigurationPersistableObjectVisitorContext.Instance)
                    .Cast<EntityBase>())
                {
                    // The service provider is set before the entity enters the set and before
                    // StartInitialization runs on it.
                    entity.SetServiceProvider(application);

                    entitiesCollection.Add(entity);

                    // Time series are kept in load order for the final phase.
                    if (entity is TimeSeriesBase timeSeries)
                    {
                        timeSeriesCollection.Add(timeSeries);
                    }
                }

                loadEntitiesProgress.Report(1);

                stopwatch.Stop();

                logger.LogInformation("{TotalEntities} entities loaded in {DurationInMs} ms", entitiesCollection.Count, stopwatch.ElapsedMilliseconds);

                IExecutionApplicationModuleManager moduleManager = application.GetService<IExecutionApplicationModuleManager>();
                IExecutionApplicationServiceManager serviceManager = application.GetService<IExecutionApplicationServiceManager>();

                ExecutionApplicationLoadingContext applicationLoadingContext = new ExecutionApplicationLoadingContext(application, this.simulation, entitiesCollection);

                // Both managers are notified only after the whole set is filled, service manager
                // first, then module manager.
                serviceManager.Loading(applicationLoadingContext);
                moduleManager.Loading(applicationLoadingContext);

                ISimulationLoadingContext entityContext = new SimulationLoadingContext(application, simulation, entitiesCollection);

                logger.LogDebug(ExecutionResources.EntityStoreEntitiesInitialization);

                stopwatch = Stopwatch.StartNew();

                entitiesInit.Report(0, ExecutionUIResources.EntityStoreEntitiesInitialization);

                // StartInitialization runs concurrently across entities, so it must not rely on
                // another entity having been initialized.
                ParallelHelper.ForEach(entitiesCollection, (EntityBase entity) =>
                {
                    entity.StartInitialization(entityContext);
                });

                stopwatch.Stop();

                logger.LogDebug("{NbEntities} entities have been initialized in {DurationInMs} ms", entitiesCollection.Count, stopwatch.ElapsedMilliseconds);

                entitiesInit.Report(1);

                stopwatch = Stopwatch.StartNew();

                timeSeriesDependencyGraphInit.Report(0, ExecutionUIResources.EntityStoreTimeSeriesDependencyGraphInitialization);

                // Built from the full, initialized set, and needed before the next phase because
                // each time series asks it for its sources.
                timeSeriesDependencyGraph = TimeSeries.TimeSeriesDependencyGraph.Create(entitiesCollection);

                stopwatch.Stop();

                logger.LogDebug("Time series dependency graph created in {DurationInMs} ms", stopwatch.ElapsedMilliseconds);

                timeSeriesDependencyGraphInit.Report(1);

                // Set before time series initialization, so an exception in that loop leaves the
                // store flagged as loaded.
                isLoaded = true;

                logger.LogDebug("Initialization of {NbTimeSeries} time series", timeSeriesCollection.Count);

                stopwatch = Stopwatch.StartNew();

                timeSeriesInit.Report(0, ExecutionUIResources.EntityStoreTimeSeriesInitialization);

                for (int i = 0; i < timeSeriesCollection.Count; i++)
                {
                    // Reports the index against the total, e.g. with 4 series it reports 0, 1, 2
                    // and 3 of 4; completion comes from options.Progress.Report(1) after the
                    // block.
                    timeSeriesInit.Report(i, timeSeriesCollection.Count);

                    // Series are initialized in load order, each receiving the sources the graph
                    // gives for it.
                    IReadOnlyList<TimeSeriesBase> cachingSources = timeSeriesDependencyGraph.GetSources(timeSeriesCollection[i]);

                    timeSeriesCollection[i].Initialize(cachingSources);
                }

                logger.LogDebug("{NbTimeSeries} time series initialized in {DurationInMs} ms", timeSeriesCollection.Count, stopwatch.ElapsedMilliseconds);
            }

            options.Progress.Report(1);

            // Runs after everything is loaded; its failures are logged and never propagate out of
            // Load.
            DumpEntityStore();
        }

        /// <summary>
        /// Reachable only through IRuntimeDisposable; a second call returns at once without
        /// disposing again.
        /// </summary>
        void IRuntimeDisposable.Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            IsDisposed = true;

            DisposeResources();
        }

        public IEntityBase[] Find(ObjectCriteria criteria)
        {
            ValidationHelper.IsNotNull(criteria, nameof(criteria));

            ContractReboot.Requires<InvalidOperationException>(IsLoaded, CoreResources.EntitiesNotLoaded);

            // Entities inside BuildQuery also rejects a disposed store, so the disposal check
            // happens there.
            criteria.Check(nameof(criteria));

            // Sorting by Id makes the result order independent of the set's internal order.
            return BuildQuery(criteria).OrderBy(entity => entity.Id).ToArray();
        }

        /// <summary>
        /// Reads every property whose type implements IEntityReference and skips null, embedded and
        /// Id-less references; e.g. an entity with a plain reference to g1 and an embedded
        /// reference yields only g1.
        /// </summary>
        private static IQueryable<Guid> GetEntityReferences(IEntityBase entity)
        {
            ValidationHelper.IsNotNull(entity, nameof(entity));

            return ReflectionHelper.GetProperties(entity.GetType())
                .AsQueryable()
                .Where(property => typeof(IEntityReference).IsAssignableFrom(property.PropertyType))
                .Select(property => property.GetValue(entity, null))
                .Cast<IEntityReference>()
                .Where(propertyReference => propertyReference != null)
                .Where(propertyReference => !propertyReference.IsEmbedded && propertyReference.Id != null)
                .Select(propertyReference => propertyReference.Id.Value);
        }

        private static bool IsPropertyValueMatch(IEntityBase entity, ObjectPropertyCriteria propertyCriteria)
        {
            ValidationHelper.IsNotNull(entity, nameof(entity));
            ValidationHelper.IsNotNull(propertyCriteria, nameof(propertyCriteria));

            // Single throws unless exactly one property has the criteria's name.
            PropertyInfo property = ReflectionHelper.GetProperties(entity.GetType()).Single(p => p.Name == propertyCriteria.Name);

            object value = property.GetValue(entity, null);

            // Reference-valued properties are compared by Id whatever the operator is.
            if (value is IEntityReference entityReference)
            {
                return Equals(entityReference.Id, propertyCriteria.Value);
            }

            // Contains is supported only on string properties: a null value matches only a null
            // criteria value, a null criteria value matches no non-null string, and other property
            // types throw NotSupportedException.
            if (propertyCriteria.Operator == ObjectPropertyOperatorCriteria.Contains)
            {
                if (property.PropertyType == typeof(string))
                {
                    if (value is null)
                    {
                        return propertyCriteria.Value is null;
                    }

                    if (propertyCriteria.Value is null)
                    {
                        return false;
                    }

                    return ((string)value).Contains((string)propertyCriteria.Value);
                }

                throw new NotSupportedException(StringHelper.FormatCurrentCulture(ExecutionResources.OperatorPropertyNotSupported, propertyCriteria.Operator, property.PropertyType, property.Name));
            }

            // Uses object.Equals, so types must agree; a boxed int 5 equals 5 but not 5L.
            return Equals(value, propertyCriteria.Value);
        }

        /// <summary>
        /// True when any entity in references holds a non-embedded reference to this entity's Id.
        /// </summary>
        private static bool IsReferencedBy(IEntityBase entity, IQueryable<IEntityBase> references)
        {
            return references.SelectMany(reference => GetEntityReferences(reference)).Contains(entity.Id);
        }

        private void DumpEntityStore()
        {
            try
            {
                // No dump directory means no dump; the catch below turns any failure, including a
                // null options value, into a logged error.
                if (string.IsNullOrEmpty(dgmlOptions.Value?.DgmlDumpDirectory))
                {
                    return;
                }

                DgmlEntityStoreGraph dgmlEntityStore = DgmlEntityStoreGraph.Build(this);

                // Fixed file name, so each Load overwrites the previous dump.
                string file = Path.Combine(dgmlOptions.Value.DgmlDumpDirectory, "EntityStore.dgml");

                using (StreamWriter writer = new StreamWriter(file))
                {
                    dgmlEntityStore.Save(writer);
                }

                logger.LogDebug(ExecutionResources.TraceDumpEntityStore, file);
            }
            catch (Exception exception)
            {
                logger.LogError(exception, ExecutionResources.TraceDumpEntityStoreFailed);
            }
        }

        /// <summary>
        /// Every filter narrows the query, so an entity must meet all given criteria; Entities
        /// throws when the store is not loaded.
        /// </summary>
        private IQueryable<IEntityBase> BuildQuery(ObjectCriteria criteria)
        {
            IQueryable<IEntityBase> queryable = Entities.AsQueryable();

            if (criteria.ObjectIds.Count > 0)
            {
                queryable = queryable.Where(entity => criteria.ObjectIds.Contains(entity.Id));
            }

            if (criteria.Types.Count > 0)
            {
                queryable = queryable.Where(entity => criteria.Types.Any(type => type.IsInstanceOfType(entity)));
            }

            foreach (ObjectPropertyCriteria propertyCriteria in criteria.Properties)
            {
                // The foreach variable is fresh per iteration, so each filter captures its own
                // property criteria.
                queryable = queryable.Where(entity => IsPropertyValueMatch(entity, propertyCriteria));
            }

            if (criteria.ReferenceId is not null)
            {
                queryable = queryable.Where(entity => GetEntityReferences(entity).Contains(criteria.ReferenceId.Value));
            }

            // Nested criteria build their own query recursively; e.g. References with Types {Pump}
            // keeps only entities that some matching Pump refers to.
            if (!criteria.References.IsNotFilled())
            {
                IQueryable<IEntityBase> referencesQueryable = BuildQuery(criteria.References);

                queryable = queryable.Where(entity => IsReferencedBy(entity, referencesQueryable));
            }

            return queryable;
        }

        private void CheckObjectState()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }

        /// <summary>
        /// Disposable entities are disposed but the set is not cleared; Load replaces it right
        /// after.
        /// </summary>
        private void DisposeResources()
        {
            (executionRepository as IDisposable)?.Dispose();

            // Nulling the field lets the ExecutionRepository getter create a new repository on its
            // next access.
            executionRepository = null;

            entitiesCollection.OfType<IDisposable>().ForEach((IDisposable e) =>
            {
                e.Dispose();
            });
        }

        /// <summary>
        /// Passed to each entity's StartInitialization; the simulation and every entity in the set
        /// must be non-null, while the application is stored unchecked.
        /// </summary>
        private sealed class SimulationLoadingContext : ISimulationLoadingContext, IEm2sServiceProvider
        {
            public SimulationLoadingContext(IExecutionApplication application, Simulation simulation, ReadOnlyEntitySet entities)
            {
                ValidationHelper.IsNotNull(simulation, nameof(simulation));
                ValidationHelper.AllItemsAreNotNull(entities, nameof(entities));

                Application = application;
                Simulation = simulation;
                Entities = entities;
            }

            public Simulation Simulation
            {
                get;
            }

            public ReadOnlyEntitySet Entities
            {
                get;
            }

            public IExecutionApplication Application
            {
                get;
            }

            /// <summary>
            /// Forwards straight to the application with no load or disposal check.
            /// </summary>
            public object TryGetService(Type serviceType)
            {
                return Application.TryGetService(serviceType);
            }
        }
    }
}
