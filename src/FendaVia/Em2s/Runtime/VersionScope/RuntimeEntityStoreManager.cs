/*
 * Keeps one loaded entity store per version id in a concurrent cache. CreateEntityStore builds and
 * loads a RuntimeEntityStore the first time a version is requested and returns the cached store on
 * later calls. GetEntityStore only reads the cache and throws for a version that was never created
 * or has already been removed, so callers must create a version's store before getting it.
 * DisposeEntityStore takes the store out of the cache and disposes it when it implements
 * IRuntimeDisposable.
 */
using Microsoft.Extensions.Options;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime.Configuration;
using System;
using System.Collections.Concurrent;

namespace FendaVia.Em2s.Runtime.VersionScope
{
    internal sealed class RuntimeEntityStoreManager : IRuntimeEntityStoreManager
    {
        #region Private Fields

        private readonly IExecutionApplication executionApplication;
        private readonly IOptions<RuntimeEntityStoreOptions> runtimeEntityStoreOptions;
        private readonly ConcurrentDictionary<int, IEntityStore> entityStoreCache;

        #endregion Private Fields

        #region Public Constructors

        public RuntimeEntityStoreManager
        (
            IExecutionApplication executionApplication,
            IOptions<RuntimeEntityStoreOptions>? runtimeEntityStoreOptions = null
        )
        {
            this.executionApplication = executionApplication;
            // May be null; it is handed unchanged to every RuntimeEntityStore this manager builds.
            this.runtimeEntityStoreOptions = runtimeEntityStoreOptions;
            entityStoreCache = new ConcurrentDictionary<int, IEntityStore>();
        }

        #endregion Public Constructors

        #region Internal Properties

        /// <summary>
        /// Returns the live cache rather than a copy, so any change made through it affects what
        /// the public methods see.
        /// </summary>
        internal ConcurrentDictionary<int, IEntityStore> EntityStoreCache
        {
            get => entityStoreCache;
        }

        #endregion Internal Properties

        #region Public Methods

        public IEntityStore GetEntityStore(int versionId)
        {
            if (!entityStoreCache.TryGetValue(versionId, out IEntityStore? entityStore))
            {
                throw new InvalidOperationException($"Unable to get the Entity Store for version {versionId}.");
            }
            return entityStore;
        }

        public IEntityStore CreateEntityStore(Simulation simulation, EntityStoreLoadOptions options)
        {
            // GetOrAdd can run the factory more than once under concurrent calls for one version;
            // only one result is kept and a store this call loaded in vain is disposed.
            IEntityStore? loadedEntityStore = null;
            var entityStore = entityStoreCache.GetOrAdd(simulation.VersionId, _ =>
            {
                var runtimeEntityStore = new RuntimeEntityStore(executionApplication, runtimeEntityStoreOptions);
                // Load runs inside the factory, so a store becomes visible in the cache only after
                // loading; if Load throws, GetOrAdd adds nothing and the exception reaches the
                // caller.
                runtimeEntityStore.Load(simulation, options);
                return loadedEntityStore = runtimeEntityStore;
            });
            if (loadedEntityStore != null && loadedEntityStore != entityStore)
            {
                (loadedEntityStore as IRuntimeDisposable)?.Dispose();
            }
            return entityStore;
        }

        public void DisposeEntityStore(int versionId)
        {
            // Removing before disposing means a later GetEntityStore throws instead of handing out
            // a disposed store; a second call for the same version finds nothing and does nothing.
            if (entityStoreCache.TryRemove(versionId, out IEntityStore? entityStore))
            {
                (entityStore as IRuntimeDisposable)?.Dispose();
            }
        }


        #endregion Public Methods
    }
}
