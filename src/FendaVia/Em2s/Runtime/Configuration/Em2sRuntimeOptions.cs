using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Licensing;
using FendaVia.Em2s.Licensing.StandardLicensing;

namespace FendaVia.Em2s.Runtime.Configuration;

/// <summary>
/// Provides configuration settings for the Em2s Standard module.
/// </summary>
public class Em2sRuntimeOptions : IEm2sRuntimeOptions
{
    /// <summary>
    /// Each options object owns its own registry; modules registered here are visible only through
    /// this instance's ModuleRegistry.
    /// </summary>
    private readonly IModuleRegistry moduleRegistry;

    internal Em2sRuntimeOptions(IServiceCollection services, IConfiguration configuration)
    {
        ValidationHelper.IsNotNull(services);
        ValidationHelper.IsNotNull(configuration);

        Services      = services;
        Configuration = configuration;

        moduleRegistry = new ModuleRegistry();

        // Default configuration key names; callers may overwrite them before services are built.
        ConnectionStringName = "DefaultEm2sRepository";
        PostGreConnectionStringName = "DefaultEm2sPostgresRepository";
    }

    /// <summary>
    /// Gets the license check options.
    /// </summary>
    public LicenseCheckOptions LicenseCheckOptions { get; } = new LicenseCheckOptions();

    /// <inheritdoc/>
    public IConfiguration Configuration { get; }

    /// <summary>
    /// Gets or sets the name of the connection string.
    /// </summary>
    public string ConnectionStringName { get; set; }

    /// <summary>
    /// Gets or sets the name of the PostGre connection string.
    /// </summary>
    public string PostGreConnectionStringName { get; set; }

    /// <inheritdoc/>
    public IServiceCollection Services { get; }

    internal Action<Em2sEventBusOptions>? BusSetupAction { get; private set; }

    internal Action<Em2sRuntimeConfiguration>? RuntimeConfigurationAction { get; private set; }

    /// <summary>
    /// Actions run in the order they were added; the list keeps duplicates.
    /// </summary>
    internal List<Action<IServiceCollection>> PostConfigureServicesActions { get; } = new ();

    internal Action<ITimeSeriesManagerBuilder>? TimeSeriesRepositoryConfigureAction { get; private set; }
    
    internal Action<ITimeSeriesForecastDataManagerBuilder>? ForecastTimeSeriesRepositoryConfigureAction { get; private set; }
    
    internal Action<IDataSamplesCommentManagerBuilder>? TimeSeriesDataSamplesCommentRepositoryConfigureAction { get; private set; }

    /// <summary>
    /// A set, so defining the same entity type twice stores it once.
    /// </summary>
    internal HashSet<Type> TypesToLoadInEntityStore { get; } = new ();

    internal IModuleRegistry ModuleRegistry => moduleRegistry;

    /// <summary>
    /// Configure entity store runtime module
    /// </summary>
    /// <param name="configAction">Action used to configure entity store runtime module</param>
    public void ConfigureRuntime(Action<Em2sRuntimeConfiguration> configAction)
    {
        ValidationHelper.IsNotNull(configAction);

        // Combines delegates instead of replacing them, so every configuration action passed here
        // runs, in registration order.
        RuntimeConfigurationAction += configAction;
    }

    /// <summary>
    /// Registers a runtime module.
    /// </summary>
    /// <param name="name">The name of the module to register</param>
    /// <param name="module">The module to register</param>
    public void RegisterModule(string name, RuntimeModuleBase module)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(name);
        ValidationHelper.IsNotNull(module);

        moduleRegistry.RegisterModule(name, module);
    }

    /// <summary>
    /// Registers a runtime module.
    /// </summary>
    /// <param name="name">The name of the module to register</param>
    /// <param name="moduleType">The type of the module to register</param>
    public void RegisterModule(string name, Type moduleType)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(name);
        ValidationHelper.IsNotNull(moduleType);
        // Abstract types cannot be created by Activator, so they are rejected before
        // instantiation.
        ValidationHelper.IsFalse(moduleType.IsAbstract, nameof(moduleType));
        // Only types implementing IRuntimeModule are accepted; the cast below then cannot yield
        // null for a successfully created instance.
        ValidationHelper.IsTrue(moduleType.GetInterfaces().ToList().Contains(typeof(IRuntimeModule)), nameof(moduleType));

        // Requires a public parameterless constructor; otherwise Activator throws here.
        IRuntimeModule? module = Activator.CreateInstance(moduleType) as IRuntimeModule;

        moduleRegistry.RegisterModule(name, module);
    }

    /// <summary>
    /// Registers a runtime module.
    /// </summary>
    /// <typeparam name="TModule">The type of the module to register</typeparam>
    /// <param name="name">The name of the module to register</param>
    public void RegisterModule<TModule>(string name) where TModule : RuntimeModuleBase { RegisterModule(name, typeof(TModule)); }

    /// <summary>
    /// Adds the Em2s interoperability bus
    /// </summary>
    /// <param name="busSetupAction"> An action to configure the bus manager</param>
    public Em2sRuntimeOptions AddEm2sBus(Action<Em2sEventBusOptions>? busSetupAction = null)
    {
        // A null action becomes a no-op, so BusSetupAction being non-null marks that the bus was
        // requested.
        BusSetupAction = busSetupAction ?? (_ => { });

        return this;
    }

    /// <summary>
    /// Enables the license check. 
    /// </summary>
    public Em2sRuntimeOptions EnableLicenseCheck(
        bool    checkModules  = false,
        string? validationKey = null)
    {
        LicenseCheckOptions.LicenseCheckEnabled = true;
        LicenseCheckOptions.ModulesCheckEnabled = checkModules;

        // A null key keeps whatever validation key is already set rather than clearing it.
        if (validationKey != null) { LicenseCheckOptions.ValidationKey = validationKey; }

        return this;
    }

    public Em2sRuntimeOptions ConfigureTimeSeriesDataSamplesCommentRepository(Action<IDataSamplesCommentManagerBuilder> options)
    {
        // Replaces any earlier action; only the last call takes effect.
        TimeSeriesDataSamplesCommentRepositoryConfigureAction = options;
        
        return this;
    }

    public Em2sRuntimeOptions ConfigureTimeSeriesRepository(Action<ITimeSeriesManagerBuilder>? options = null)
    {
        // Replaces any earlier action; passing null clears it.
        TimeSeriesRepositoryConfigureAction = options;

        return this;
    }

    public Em2sRuntimeOptions ConfigureForecastTimeSeriesRepository(Action<ITimeSeriesForecastDataManagerBuilder>? options = null)
    {
        ForecastTimeSeriesRepositoryConfigureAction = options;

        return this;
    }

    public Em2sRuntimeOptions DefineEntityTypesToLoad(params Type[] types)
    {
        // Rejects null entries before any type is added, so a null never reaches the set.
        ValidationHelper.AllItemsAreNotNull(types);

        foreach (Type entityType in types)
        {
            // Types checked one at a time: on an invalid type, the valid types before it have
            // already been added.
            if (!typeof(IEntityBase).IsAssignableFrom(entityType))
            {
                throw new ArgumentException($"{entityType.FullName} is not derived from {nameof(IEntityBase)}");
            }

            TypesToLoadInEntityStore.Add(entityType);
        }

        return this;
    }

    internal Em2sRuntimeOptions PostConfigureServices(Action<IServiceCollection> postConfigureServicesAction)
    {
        ValidationHelper.IsNotNull(postConfigureServicesAction);

        PostConfigureServicesActions.Add(postConfigureServicesAction);

        return this;
    }
}
