/*
 * Holds at most one instance per service type per version, in nested concurrent dictionaries.
 * GetOrAddService stores the first instance offered for a version and type and returns it to later
 * callers, disposing any other IRuntimeDisposable instance it is given. GetService only looks up.
 * LoadServices resolves every VersionedServiceRegistration from the given provider and logs the
 * time each one takes. DisposeServices drops a version's whole dictionary and disposes the
 * instances in it.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace FendaVia.Em2s.Runtime.VersionScope
{
    internal class RuntimeVersionedServiceManager : IRuntimeVersionedServiceManager
    {
        #region Private Fields

        private readonly ILogger logger;
        /// <summary>
        /// The outer key is the version and the inner key is the service type.
        /// </summary>
        private readonly ConcurrentDictionary<int, ConcurrentDictionary<Type, object>> services = new ConcurrentDictionary<int, ConcurrentDictionary<Type, object>>();

        #endregion Private Fields

        #region Public Constructors

        public RuntimeVersionedServiceManager(
            ILogger<RuntimeVersionedServiceManager> logger)
        {
            this.logger = logger;
        }

        #endregion Public Constructors

        #region Public Methods

        public object GetOrAddService(Type serviceType, int version, object instance)
        {
            var scopeServices = services.GetOrAdd(version, scopeId => new ConcurrentDictionary<Type, object>());
            if (scopeServices.TryGetValue(serviceType, out var existingInstance))
            {
                // Instances are compared by reference. For example, if version 3 already holds A
                // for a type, offering B disposes B and returns A, while offering A again disposes
                // nothing.
                if (instance != existingInstance)
                {
                    (instance as IRuntimeDisposable)?.Dispose();

                }
                return existingInstance;
            }
            // A concurrent first call that stored its instance in between wins; this one is then
            // disposed as above.
            return scopeServices.TryAdd(serviceType, instance) ? instance : GetOrAddService(serviceType, version, instance);
        }

        public object GetService(Type serviceType, int version)
        {
            // An unknown version gets an empty inner dictionary added as a side effect, so a
            // lookup after DisposeServices leaves an empty entry for that version.
            if (services.GetOrAdd(version, scopeId => new ConcurrentDictionary<Type, object>()).TryGetValue(serviceType, out var instance))
            {
                return instance;
            }
            return null;
        }

        public void LoadServices(IEm2sServiceProvider serviceProvider)
        {
            // Materialised once so that the logged count and the loop use the same registrations.
            var registrations = serviceProvider.GetService<IEnumerable<VersionedServiceRegistration>>().ToList();
            logger.LogInformation("Loading all versioned services... [Count: {RegistrationsCount}]", registrations.Count);
            var totalLoadStopwatch = Stopwatch.StartNew();
            var serviceLoadStopwatch = new Stopwatch();
            foreach (var registration in registrations)
            {
                serviceLoadStopwatch.Restart();
                // The resolved instance is discarded. The call is made for the resolution itself,
                // and the debug log reports how long it took.
                serviceProvider.GetService(registration.ServiceType);
                serviceLoadStopwatch.Stop();
                logger.LogDebug("Versioned service loaded. [ServiceType: {ServiceType}] [Duration: {Duration:N0} ms]", registration.ServiceType, serviceLoadStopwatch.ElapsedMilliseconds);
            }
            totalLoadStopwatch.Stop();
            logger.LogInformation("All versioned services loaded. [Count: {RegistrationsCount}] [Duration: {TotalDuration:N0} ms]", registrations.Count, totalLoadStopwatch.ElapsedMilliseconds);
        }

        public void DisposeServices(int version)
        {
            // An unknown or already disposed version returns without doing anything.
            if (!services.TryRemove(version, out var versionedServices))
            {
                return;
            }
            foreach (var instance in versionedServices.Values)
            {
                (instance as IRuntimeDisposable)?.Dispose();
            }
        }

        #endregion Public Methods
    }
}
