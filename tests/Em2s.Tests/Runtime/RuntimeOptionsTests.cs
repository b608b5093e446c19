/*
 * Checks what AddEm2sRuntime and Em2sRuntimeOptions register, without starting a host. Modules can
 * be registered by instance, by type or by generic argument, and invalid module and entity type
 * registrations are refused. Keys of the Em2s configuration section reach the runtime
 * configuration and each option class, and the runtime configuration accepts several kinds of time
 * zone name. Setup calls can replace a default service or add new ones. Each test builds its own
 * service collection and provider, so nothing is shared between tests.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.Runtime.Configuration;
using FendaVia.Em2s.Runtime.License;
using FendaVia.Em2s.TimeSeries;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Em2s.Tests.Runtime;

public class RuntimeOptionsTests
{
    [Fact]
    public void ModulesRegisteredEachWayReachTheRuntime()
    {
        var services = new ServiceCollection();

        services.AddEm2sRuntime(new ConfigurationBuilder().Build(), runtime =>
        {
            runtime.RegisterModule("ByInstance", new Module());
            runtime.RegisterModule("ByType", typeof(Module));
            runtime.RegisterModule<Module>("Generic");
        });

        var modules = services.BuildServiceProvider().GetRequiredService<RegisteredModules>();
        // Modules keep the order in which they were registered, whatever form each registration
        // used.
        Assert.Equal(["ByInstance", "ByType", "Generic"], modules.Select(m => m.Name));
    }

    [Fact]
    public void InvalidModuleRegistrationsAreRefused()
    {
        var runtime = new Em2sRuntimeOptions(new ServiceCollection(), new ConfigurationBuilder().Build());
        var module = new Module();
        runtime.RegisterModule("Module", module);

        // Names are compared ignoring case, so MODULE clashes with Module.
        Assert.Throws<InvalidOperationException>(() => runtime.RegisterModule("MODULE", new Module()));
        // The same module instance cannot be registered a second time under another name.
        Assert.Throws<InvalidOperationException>(() => runtime.RegisterModule("Other", module));
        // Only concrete module types are accepted: an abstract base, an unrelated type and a blank
        // name are argument errors.
        Assert.Throws<ArgumentException>(() => runtime.RegisterModule("Abstract", typeof(RuntimeModuleBase)));
        Assert.Throws<ArgumentException>(() => runtime.RegisterModule("NotAModule", typeof(string)));
        Assert.Throws<ArgumentException>(() => runtime.RegisterModule(" ", new Module()));
        // Only entity types may be loaded, so string is refused.
        Assert.Throws<ArgumentException>(() => runtime.DefineEntityTypesToLoad(typeof(string)));
    }

    [Fact]
    public void SettingsOfTheEm2sSectionReachTheirReaders()
    {
        var services = new ServiceCollection();
        // In-memory configuration with one key under the Em2s section for each setting read back
        // below.
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Em2s:TimeZone"] = "Europe/Paris",
            ["Em2s:Mode"] = "MinimalProcessing",
            ["Em2s:DumpGraphOptions:DgmlDumpDirectory"] = "dumps",
            ["Em2s:ConfigurationOptions:CacheOptions:EnableCache"] = "true",
            ["Em2s:ExecutionOptions:DisableScheduledTasks"] = "true",
            ["Em2s:SchedulerOptions:DelayBeforeRemovingEndedTask"] = "00:00:05",
            ["Em2s:LicenseOptions:Key"] = "key",
        }).Build();

        services.AddEm2sRuntime(configuration, runtime =>
        {
            // Maintenance is switched on in code, next to the values that come from the
            // configuration section.
            runtime.ConfigureRuntime(c => c.EnableMaintenanceState = true);
            runtime.DefineEntityTypesToLoad(typeof(Entity));
        });
        var provider = services.BuildServiceProvider();

        var runtimeConfiguration = provider.GetRequiredService<Em2sRuntimeConfiguration>();
        // The configured mode MinimalProcessing is read as RuntimeMode.Minimal.
        Assert.Equal(RuntimeMode.Minimal, runtimeConfiguration.Mode);
        Assert.True(runtimeConfiguration.EnableMaintenanceState);
        // The configured time zone name reaches the time service.
        Assert.Equal(TimeZoneConverter.TZConvert.GetTimeZoneInfo("Europe/Paris"), provider.GetRequiredService<ITimeService>().TimeZone);
        Assert.Equal("dumps", provider.GetRequiredService<IOptions<DgmlOptions>>().Value.DgmlDumpDirectory);
        Assert.True(provider.GetRequiredService<IOptions<CacheOptions>>().Value.EnableCache);
        Assert.True(provider.GetRequiredService<IOptions<ExecutionOptions>>().Value.DisableScheduledTasks);
        // The text "00:00:05" binds to a TimeSpan of five seconds.
        Assert.Equal(TimeSpan.FromSeconds(5), provider.GetRequiredService<IOptions<SchedulerOptions>>().Value.DelayBeforeRemovingEndedTask);
        Assert.Equal("key", provider.GetRequiredService<IOptions<LicenseOptions>>().Value.Key);
        Assert.Equal([typeof(Entity)], provider.GetRequiredService<IOptions<RuntimeEntityStoreOptions>>().Value.EntityTypesToLoad);
    }

    [Fact]
    public void TimeZoneNamesAreResolved()
    {
        // An empty name and local both give the machine's local zone, and utc gives UTC.
        Assert.Equal(TimeZoneInfo.Local, new Em2sRuntimeConfiguration { TimeZone = "" }.TimeZoneInfo);
        Assert.Equal(TimeZoneInfo.Local, new Em2sRuntimeConfiguration { TimeZone = "local" }.TimeZoneInfo);
        Assert.Equal(TimeZoneInfo.Utc, new Em2sRuntimeConfiguration { TimeZone = "utc" }.TimeZoneInfo);
        // A Windows zone ID resolves to the same zone as the IANA name it maps to through
        // TimeZoneConverter.
        Assert.Equal(TimeZoneConverter.TZConvert.GetTimeZoneInfo("Europe/Paris"), new Em2sRuntimeConfiguration { TimeZone = "Romance Standard Time" }.TimeZoneInfo);
        // ThrowsAny accepts this exception type or one derived from it for an unknown name.
        Assert.ThrowsAny<TimeZoneNotFoundException>(() => new Em2sRuntimeConfiguration { TimeZone = "Nowhere/City" }.TimeZoneInfo);
    }

    [Fact]
    public void SetupCallsAreRunAndReplacementsWinOverTheDefaults()
    {
        var services = new ServiceCollection();
        var registration = new object();

        services.AddEm2sRuntime(new ConfigurationBuilder().Build(), runtime =>
        {
            // The replacement is what resolves for ITimeSeriesManager, instead of the default.
            runtime.UseTimeSeriesManager<TimeSeriesManager>();
            // The repository builder registers this instance under the service type object,
            // resolved back below as the very same instance.
            runtime.ConfigureTimeSeriesRepository(builder => builder.RegisterEntityStoreService(typeof(object), registration));
            // Adding the bus registers its options, which is all that is checked.
            runtime.AddEm2sBus();
        });
        var provider = services.BuildServiceProvider();

        Assert.IsType<TimeSeriesManager>(provider.GetRequiredService<ITimeSeriesManager>());
        Assert.Same(registration, provider.GetRequiredService<object>());
        Assert.NotNull(provider.GetService<Em2sEventBusOptions>());
    }

    /// <summary>
    /// Time series manager whose members all throw NotSupportedException; only its resolved type is
    /// checked.
    /// </summary>
    private sealed class TimeSeriesManager : ITimeSeriesManager
    {
        public Task<DeletedDataSamplesResult> DeleteDataSamplesAsync(TimeSeriesDataSamplesDeletionCriteria criteria, TimeSeriesDataSamplesDeletionOptions options, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default) => throw new NotSupportedException();

        public Task DeleteDataSamplesStatusRecordsAsync(TimeSeriesDataSamplesStatusRecordsDeletionCriteria criteria, TimeSeriesDataSamplesStatusRecordsDeletionOptions options, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default) => throw new NotSupportedException();

        public Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, InstantTimeSeriesQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default) => throw new NotSupportedException();

        public Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, IntervalTimeSeriesQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default) => throw new NotSupportedException();

        public Task<ITimeSeriesProperties> GetPropertiesAsync<TValue>(TimeSeriesBase<TValue> timeSeries, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default) => throw new NotSupportedException();

        public Task<SavedDataSamplesResult<TValue>> SaveDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesDataSamples<TValue>> timeSeriesDataSamples, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default) => throw new NotSupportedException();

        public Task SavePropertiesAsync<TValue>(TimeSeriesBase<TValue> timeSeries, ITimeSeriesPersistableProperties properties, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    }

    /// <summary>
    /// Empty concrete types, enough to pass the module and entity type checks.
    /// </summary>
    private sealed class Module : RuntimeModuleBase;

    private sealed class Entity : EntityBase;
}
