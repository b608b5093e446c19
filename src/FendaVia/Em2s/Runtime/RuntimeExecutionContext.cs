/*
 * Holds the services one simulation run uses, resolved once from a scoped service provider when
 * the context is built. It also owns a RuntimeComputeManager that is created over the context
 * itself. After IRuntimeDisposable.Dispose, which disposes the compute manager, most accessors and
 * TryGetService throw ObjectDisposedException. ServiceProvider and CurrentSimulation stay readable
 * after disposal.
 */
using System;
using FendaVia.Em2s.Execution;
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s.Runtime.Compute;
using Microsoft.Extensions.Logging;
using FendaVia.Em2s.Runtime.Configuration;
using Microsoft.Extensions.Options;

namespace FendaVia.Em2s.Runtime
{
	public sealed class RuntimeExecutionContext : IExecutionContext, IRuntimeDisposable
	{
		/// <summary>
		/// Only the two arguments are checked for null. Services resolved here through
		/// GetService&lt;T&gt; come back null when they are unregistered, and are stored as null
		/// without error.
		/// </summary>
		internal RuntimeExecutionContext(IServiceProvider scopedServiceProvider, Simulation currentSimulation)
		{
			ValidationHelper.IsNotNull(scopedServiceProvider, nameof(scopedServiceProvider));
			ValidationHelper.IsNotNull(currentSimulation, nameof(currentSimulation));

			this.scopedServiceProvider = scopedServiceProvider;
			this.currentSimulation = currentSimulation;

			scheduler = this.scopedServiceProvider.GetService<IRuntimeScheduler>();
			entityStore = this.scopedServiceProvider.GetService<IEntityStore>();
			timeService = this.scopedServiceProvider.GetService<ITimeService>();

			executionManager = this.scopedServiceProvider.GetService<IExecutionManager>();
			application = this.scopedServiceProvider.GetService<IExecutionApplication>();

			ILogger<RuntimeComputeManager> runtimeComputeManagerLogger =
				this.scopedServiceProvider.GetService<ILogger<RuntimeComputeManager>>();

			IOptions<DgmlOptions> dgmlOptions = this.scopedServiceProvider.GetService<IOptions<DgmlOptions>>();

			// The context passes itself in before its computeManager field is assigned. Reading
			// ComputeManager from inside RuntimeComputeManager's constructor would therefore give
			// null.
			computeManager = new RuntimeComputeManager(this,
				this.scopedServiceProvider.GetService<ITimeSeriesComputeStrategyFactory>(),
				this.scopedServiceProvider,
				runtimeComputeManagerLogger,
				dgmlOptions,
				this.scopedServiceProvider.GetService<ITimeSeriesDependencyGraphFactory>());
		}

		/// <summary>
		/// Leaves every field null and isDisposed false. NullContext's accessors therefore return
		/// null instead of throwing.
		/// </summary>
		private RuntimeExecutionContext()
		{
		}

		public IEntityStore EntityStore { get { CheckObjectState(); return entityStore; } }
		public IExecutionManager ExecutionManager { get { CheckObjectState(); return executionManager; } }
		public IExecutionApplication Application { get { CheckObjectState(); return application; } }
		/// <summary>
		/// Unlike the other accessors, this one and CurrentSimulation skip CheckObjectState and
		/// still work after disposal.
		/// </summary>
		public IServiceProvider ServiceProvider { get { return scopedServiceProvider; } }
		public Simulation CurrentSimulation { get { return currentSimulation; } }
		public IExecutionRepository ExecutionRepository { get { CheckObjectState(); return EntityStore.ExecutionRepository; } }
		public IComputeManager ComputeManager { get { CheckObjectState(); return computeManager; } }
		public IScheduler Scheduler { get { CheckObjectState(); return scheduler; } }
		public ITimeService TimeService { get { CheckObjectState(); return timeService; } }

		Simulation IExecutionContext.Simulation { get { return CurrentSimulation; } }

		public object TryGetService(Type serviceType)
		{
			CheckObjectState();
			return scopedServiceProvider.GetService(serviceType);
		}

		/// <summary>
		/// A second call returns early, so disposal runs once. ComputeManager is read through its
		/// property, whose state check passes because isDisposed is set only afterwards. If the
		/// compute manager's Dispose throws, isDisposed stays false and a later call retries. The
		/// scoped provider itself is not disposed here.
		/// </summary>
		void IRuntimeDisposable.Dispose()
		{
			if (isDisposed)
			{
				return;
			}

			(ComputeManager as IDisposable)?.Dispose();

			isDisposed = true;
		}

		void CheckObjectState()
		{
			if (isDisposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}
		}

		readonly IExecutionApplication application;
		readonly IComputeManager computeManager;
		readonly Simulation currentSimulation;
		readonly IEntityStore entityStore;
		readonly IExecutionManager executionManager;
		readonly IRuntimeScheduler scheduler;
		readonly IServiceProvider scopedServiceProvider;
		readonly ITimeService timeService;

		bool isDisposed;

		/// <summary>
		/// One shared instance for all callers. Disposing it sets isDisposed on that single object,
		/// after which its checked accessors throw for every user.
		/// </summary>
		public static readonly RuntimeExecutionContext NullContext = new RuntimeExecutionContext();
	}
}
