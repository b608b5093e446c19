/*
 * Keeps one execution context per version id in a concurrent cache. CreateExecutionContext builds
 * a RuntimeExecutionContext the first time a version is requested. GetExecutionContext returns
 * null for an unknown version instead of throwing, and DisposeExecutionContext removes a context
 * and disposes it if it implements IRuntimeDisposable.
 */
using FendaVia.Em2s.Execution;
using System;
using System.Collections.Concurrent;

namespace FendaVia.Em2s.Runtime.VersionScope
{
    internal sealed class RuntimeExecutionContextManager : IRuntimeExecutionContextManager
    {
        #region Private Fields

        private readonly IServiceProvider serviceProvider;

        #endregion Private Fields

        #region Public Constructors

        public RuntimeExecutionContextManager(
            IServiceProvider serviceProvider
        )
        {
            this.serviceProvider = serviceProvider;
            ExecutionContextCache = new ConcurrentDictionary<int, IExecutionContext>();
        }

        #endregion Public Constructors

        #region Internal Properties

        /// <summary>
        /// Exposes the live cache, not a copy.
        /// </summary>
        internal ConcurrentDictionary<int, IExecutionContext> ExecutionContextCache { get; }

        #endregion Internal Properties

        #region Public Methods

        public IExecutionContext? GetExecutionContext(int versionId)
        {
            if (!ExecutionContextCache.TryGetValue(versionId, out IExecutionContext? context))
            {
                return null;
            }
            return context;
        }

        public IExecutionContext CreateExecutionContext(Simulation simulation)
        {
            // Under concurrent calls for one version, the factory may run more than once, but only
            // the stored context is returned to every caller.
            return ExecutionContextCache.GetOrAdd(simulation.VersionId, _ =>
            {
                return new RuntimeExecutionContext(serviceProvider, simulation);
            });
        }

        public void DisposeExecutionContext(int versionId)
        {
            // When nothing is removed, context is null and the null-conditional call skips
            // Dispose, so repeating the call for a version does nothing.
            ExecutionContextCache.TryRemove(versionId, out IExecutionContext? context);
            (context as IRuntimeDisposable)?.Dispose();
        }

        #endregion Public Methods
    }
}
