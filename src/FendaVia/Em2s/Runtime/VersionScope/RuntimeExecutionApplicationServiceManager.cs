/*
 * Passes each of the three lifecycle notifications (Loading, Loaded and Starting) to every
 * IExecutionApplicationService the service provider returns, in the provider's order. The service
 * list is requested from the provider on every call rather than kept in a field.
 */
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s.Execution;
using System;
using System.Diagnostics.CodeAnalysis;

namespace FendaVia.Em2s.Runtime.VersionScope
{
    [ExcludeFromCodeCoverage]
    internal class RuntimeExecutionApplicationServiceManager : IExecutionApplicationServiceManager
    {
        #region Private Fields

        private readonly IServiceProvider serviceProvider;

        #endregion Private Fields

        #region Public Constructors

        public RuntimeExecutionApplicationServiceManager(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        #endregion Public Constructors

        #region Public Methods

        public void Loaded(IExecutionApplicationServiceLoadedContext context)
        {
            // The loop has no exception handling, so a service that throws stops the loop and the
            // services after it are not notified.
            foreach (var service in serviceProvider.GetServices<IExecutionApplicationService>())
            {
                service.Loaded(context);
            }
        }

        public void Loading(IExecutionApplicationServiceLoadingContext context)
        {
            foreach (var service in serviceProvider.GetServices<IExecutionApplicationService>())
            {
                service.Loading(context);
            }
        }

        public void Starting(IExecutionApplicationServiceStartingContext context)
        {
            foreach (var service in serviceProvider.GetServices<IExecutionApplicationService>())
            {
                service.Starting(context);
            }
        }

        #endregion Public Methods
    }
}
