/*
 * Tears down everything held for one version id in a fixed order. The execution context is
 * disposed first, then the entity store, then the configuration cache and the versioned services
 * when those managers are present. Each step is logged at debug level. Each step calls its manager
 * directly with no exception handling, so a failure in one step skips the steps after it. This
 * includes the final log line.
 */
using Microsoft.Extensions.Logging;

namespace FendaVia.Em2s.Runtime.VersionScope
{
    internal sealed class RuntimeScopeDisposer : IRuntimeScopeDisposer
    {
        #region Private Fields

        private readonly IConfigurationRepositoryCacheManager cacheManager;
        private readonly IRuntimeVersionedServiceManager runtimeVersionedServiceManager;
        private readonly IRuntimeEntityStoreManager entityStoreManager;
        private readonly IRuntimeExecutionContextManager executionContextManager;
        private readonly ILogger<RuntimeScopeDisposer> logger;
        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Sets the cache manager and chains to the four-argument constructor for the other fields.
        /// </summary>
        public RuntimeScopeDisposer
        (
            IRuntimeEntityStoreManager entityStoreManager,
            IRuntimeExecutionContextManager executionContextManager,
            IRuntimeVersionedServiceManager runtimeVersionedServiceManager,
            ILogger<RuntimeScopeDisposer> logger,
            IConfigurationRepositoryCacheManager cacheManager) : this(entityStoreManager, executionContextManager, runtimeVersionedServiceManager, logger)
        {
            this.cacheManager = cacheManager;
        }

        /// <summary>
        /// Leaves cacheManager null, which makes DisposeScope skip the cache step.
        /// </summary>
        public RuntimeScopeDisposer
        (
            IRuntimeEntityStoreManager entityStoreManager,
            IRuntimeExecutionContextManager executionContextManager,
            IRuntimeVersionedServiceManager runtimeVersionedServiceManager,
            ILogger<RuntimeScopeDisposer> logger)
        {
            this.entityStoreManager = entityStoreManager;
            this.executionContextManager = executionContextManager;
            this.runtimeVersionedServiceManager = runtimeVersionedServiceManager;
            this.logger = logger;
        }

        #endregion Public Constructors

        #region Public Methods

        public void DisposeScope(int versionId)
        {
            logger.LogDebug("Disposing version {VersionId}...", versionId);

            logger.LogDebug("Disposing Execution Context...");
            executionContextManager.DisposeExecutionContext(versionId);

            logger.LogDebug("Disposing Entity Store...");
            entityStoreManager.DisposeEntityStore(versionId);

            // cacheManager is null only when the four-argument constructor was used.
            if (!(cacheManager is null))
            {
                logger.LogDebug("Disposing Cache Manager...");
                cacheManager.DisposeVersionCache(versionId);
            }

            // This manager is set from a constructor argument, so this branch is skipped only when
            // a caller passed null for it.
            if (!(runtimeVersionedServiceManager is null))
            {
                logger.LogDebug("Disposing versioned services...");
                runtimeVersionedServiceManager.DisposeServices(versionId);
            }
            logger.LogDebug("Version {VersionId} disposed", versionId);
        }

        #endregion Public Methods
    }
}
