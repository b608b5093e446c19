/*
 * Exposes application-wide services from one service provider. Each property resolves its service
 * on first read and caches it, so construction resolves nothing and a registration only has to
 * exist by the time its property is read. TryGetService bypasses that cache and asks the provider
 * on every call.
 */
using System;
using System.Collections.ObjectModel;
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Metadata;

namespace FendaVia.Em2s.Runtime
{
	[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	internal class RuntimeExecutionApplication : IExecutionApplication
	{
		public RuntimeExecutionApplication(IServiceProvider serviceProvider)
		{
			this.serviceProvider = serviceProvider;

			// Each Lazy uses the default thread-safe mode, so its factory runs at most once even
			// under concurrent reads. A missing registration yields null, which is cached like any
			// other value. An exception thrown by a factory is cached too and rethrown on every
			// later read of that property.
			version = new Lazy<Version>(() => this.serviceProvider.GetService<Version>());
			site = new Lazy<SiteApplication>(() => this.serviceProvider.GetService<SiteApplication>());
			model = new Lazy<IModelMetadata>(() => this.serviceProvider.GetService<IModelMetadata>());
			modules = new Lazy<ReadOnlyCollection<ApplicationModuleInfo>>(() => this.serviceProvider.GetService<ReadOnlyCollection<ApplicationModuleInfo>>());
			configurationVersionManager = new Lazy<IConfigurationVersionManager>(() => this.serviceProvider.GetService<IConfigurationVersionManager>());
			repositoriesFactory = new Lazy<IExecutionRepositoriesFactory>(() => this.serviceProvider.GetService<IExecutionRepositoriesFactory>());
			executionManager = new Lazy<IExecutionManager>(() => this.serviceProvider.GetService<IExecutionManager>());
			simulationManager = new Lazy<ISimulationManager>(() => this.serviceProvider.GetService<ISimulationManager>());
		}

		public Version Version { get { return version.Value; } }
		public SiteApplication Site { get { return site.Value; } }
		public IModelMetadata Model { get { return model.Value; } }
		public ReadOnlyCollection<ApplicationModuleInfo> Modules { get { return modules.Value; } }
		public IConfigurationVersionManager ConfigurationVersionManager { get { return configurationVersionManager.Value; } }
		public IExecutionRepositoriesFactory RepositoriesFactory { get { return repositoriesFactory.Value; } }
		public IExecutionManager ExecutionManager { get { return executionManager.Value; } }
		public ISimulationManager SimulationManager { get { return simulationManager.Value; } }

		/// <summary>
		/// Not cached. Each call goes straight to the provider, which returns null for an
		/// unregistered type rather than throwing.
		/// </summary>
		public object TryGetService(Type serviceType)
		{
			return serviceProvider.GetService(serviceType);
		}

		/// <summary>
		/// Shared by all the lazy factories and by TryGetService. It must stay usable for as long
		/// as a property that has not yet been read may still be read.
		/// </summary>
		readonly IServiceProvider serviceProvider;
		readonly Lazy<Version> version;
		readonly Lazy<SiteApplication> site;
		readonly Lazy<IModelMetadata> model;
		readonly Lazy<ReadOnlyCollection<ApplicationModuleInfo>> modules;
		readonly Lazy<IConfigurationVersionManager> configurationVersionManager;
		readonly Lazy<IExecutionRepositoriesFactory> repositoriesFactory;
		readonly Lazy<IExecutionManager> executionManager;
		readonly Lazy<ISimulationManager> simulationManager;
	}
}
