/*
 * Runs the program's host on a free loopback port against the local database. It checks the
 * runtime status reached under various start options, the module lifecycle calls, the startup
 * tasks and the /health endpoint. StartAsync, shared with NormalStartTests, builds the
 * application, starts it and by default waits until the runtime has left Created and Starting.
 * RecordingModule logs the lifecycle hooks it receives and can be made to fail on start or
 * shutdown. StartupTask records its name when run and can fail, with or without asking for its
 * exception to be rethrown.
 */
using System.Net;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.Runtime.Configuration;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;

namespace Em2s.Tests.Runtime;

/// <summary>
/// The program's host as the start builds it, on a free local port and the local database.
/// </summary>
[Collection("Database")]
public class RuntimeHostTests
{
    /// <summary>
    /// Runs before every test, so each start sees empty tables.
    /// </summary>
    public RuntimeHostTests()
    {
        TestDatabase.Reset("audit_log", "simulation", "configuration_entity", "configuration_version",
                           "time_series_data_sample", "time_series_properties", "time_series_forecast_data_sample");
    }

    [Fact]
    public async Task MinimalModeStartsTheModulesAndStopsEachOfThem()
    {
        // This module throws on shutdown and is registered first, which shows that the module
        // after it is still shut down.
        var failing = new RecordingModule { FailOnShutdown = true };
        var module = new RecordingModule();

        await using (var app = await StartAsync(["--Em2s:Mode=Minimal"], runtime =>
        {
            runtime.RegisterModule("Failing", failing);
            runtime.RegisterModule("Recording", module);
        }))
        {
            Assert.Equal(RuntimeStatus.Operational, Runtime(app).Status);
            Assert.Equal(["Ready", "Started"], module.Calls);
            // In minimal mode the store handed to modules at runtime start is not loaded.
            Assert.False(module.StartedStore!.IsLoaded);
            Assert.Equal((HttpStatusCode.OK, "Healthy"), await GetHealthAsync(app));
            // Execution cannot be started in minimal mode.
            Assert.Throws<NotSupportedInMinimalModeException>(() => app.Services.GetRequiredService<IExecutionManager>().Start());

            // Stopping inside the using block lets the stopped status be read before the
            // application is disposed.
            await app.StopAsync();
            Assert.Equal(RuntimeStatus.Stopped, Runtime(app).Status);
        }

        // The second module got its shutdown call although the first one threw in its own.
        Assert.Equal(["Ready", "Started", "Shutdown"], module.Calls);
        Assert.Contains("Shutdown", failing.Calls);
    }

    [Fact]
    public async Task MaintenanceFlagKeepsTheModulesWaiting()
    {
        var module = new RecordingModule();

        // The maintenance flag holds the runtime in maintenance: no module hook runs, yet health
        // still answers healthy.
        await using var app = await StartAsync(["--Em2s:EnableMaintenanceState=true"], runtime => runtime.RegisterModule("Recording", module));

        Assert.Equal(RuntimeStatus.Maintenance, Runtime(app).Status);
        Assert.Empty(module.Calls);
        Assert.Equal((HttpStatusCode.OK, "Healthy"), await GetHealthAsync(app));
    }

    [Fact]
    public async Task StartWithoutLicenceKeyFaultsTheRuntime()
    {
        // With the license check on and no key configured, the runtime faults and health answers
        // service unavailable.
        await using var app = await StartAsync(["--Em2s:Mode=Minimal"], runtime => runtime.EnableLicenseCheck());

        Assert.Equal(RuntimeStatus.Faulted, Runtime(app).Status);
        Assert.Equal((HttpStatusCode.ServiceUnavailable, "Unhealthy"), await GetHealthAsync(app));
    }

    [Fact]
    public async Task StartupTasksRunInOrderAndAFailureIsSkipped()
    {
        var ran = new List<string>();

        await using var app = await StartAsync(["--Em2s:Mode=Minimal"], runtime =>
        {
            // Registered in reverse, so the run order below comes from Order 0, 1, 2 and not from
            // registration order.
            runtime.Services.AddSingleton<IStartupTask>(new StartupTask("second", 2, ran));
            runtime.Services.AddSingleton<IStartupTask>(new StartupTask("failing", 1, ran, fail: true));
            runtime.Services.AddSingleton<IStartupTask>(new StartupTask("first", 0, ran));
        });

        // The failing task still ran in its place, and the start went on to the next task and to
        // operational status.
        Assert.Equal(["first", "failing", "second"], ran);
        Assert.Equal(RuntimeStatus.Operational, Runtime(app).Status);
    }

    [Fact]
    public async Task StartupTaskThatRethrowsKeepsTheRuntimeFromStarting()
    {
        var ran = new List<string>();

        // The runtime is not waited for, because here it never leaves Created.
        await using var app = await StartAsync(["--Em2s:Mode=Minimal"], runtime =>
            runtime.Services.AddSingleton<IStartupTask>(new StartupTask("failing", 0, ran, fail: true, rethrow: true)),
            waitForRuntime: false);

        // Waits until the failing task has run, then leaves the runtime a short while to move on;
        // it stays in Created.
        await WaitAsync(() => ran.Count > 0);
        await Task.Delay(200);
        Assert.Equal(RuntimeStatus.Created, Runtime(app).Status);
        Assert.Equal((HttpStatusCode.ServiceUnavailable, "Unhealthy"), await GetHealthAsync(app));
    }

    internal static async Task<WebApplication> StartAsync(string[] args, Action<Em2sRuntimeOptions> setupRuntime, bool waitForRuntime = true)
    {
        // Port 0 lets the server choose a free port, and GetHealthAsync reads the bound address
        // back from the server.
        var app = Program.CreateApplication([.. args, "--urls=http://127.0.0.1:0"], setupRuntime);
        await app.StartAsync();

        if (waitForRuntime)
        {
            await WaitAsync(() => Runtime(app).Status is not (RuntimeStatus.Created or RuntimeStatus.Starting));
        }

        return app;
    }

    internal static IEm2sRuntime Runtime(WebApplication app)
    {
        return app.Services.GetRequiredService<IEm2sRuntime>();
    }

    private static async Task WaitAsync(Func<bool> condition)
    {
        // Up to 200 checks 50 ms apart, about ten seconds; when time runs out it returns without
        // error and leaves the caller's asserts to fail.
        for (var i = 0; i < 200 && !condition(); i++)
        {
            await Task.Delay(50);
        }
    }

    private static async Task<(HttpStatusCode, string)> GetHealthAsync(WebApplication app)
    {
        // The first bound address carries the port chosen at start.
        var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        using var client = new HttpClient();
        var response = await client.GetAsync(address + "/health");

        return (response.StatusCode, await response.Content.ReadAsStringAsync());
    }

    internal sealed class RecordingModule : RuntimeModuleBase
    {
        public List<string> Calls { get; } = new();

        public bool FailOnShutdown { get; init; }

        public bool FailOnStarted { get; set; }

        public IEntityStore? StartedStore { get; private set; }

        public override void ConfigurationApplicationReady(ConfigurationApplicationStartedContext context)
        {
            Calls.Add("Ready");
        }

        public override Task RuntimeStartedAsync(RuntimeStartedContext context)
        {
            // Keeps the store passed at runtime start so tests can check whether it was loaded.
            StartedStore = context.EntityStore;
            Calls.Add("Started");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Records no call; it throws only when FailOnStarted is set, which NormalStartTests uses
        /// to make a version fail to start.
        /// </summary>
        public override void Started(ExecutionApplicationModuleStartedContext context)
        {
            if (FailOnStarted)
            {
                throw new InvalidOperationException("The module does not start.");
            }
        }

        public override void ApplicationShutdown(ApplicationShutdownContext context)
        {
            // Recorded before throwing, so even the failing module's Calls show Shutdown.
            Calls.Add("Shutdown");

            if (FailOnShutdown)
            {
                throw new InvalidOperationException("The module does not stop.");
            }
        }
    }

    private sealed class StartupTask(string name, int order, List<string> ran, bool fail = false, bool rethrow = false) : IStartupTask
    {
        public int Order => order;

        public string Name => name;

        public bool RethrowException => rethrow;

        public Task ExecuteAsync(CancellationToken cancellationToken)
        {
            ran.Add(name);

            return fail ? Task.FromException(new InvalidOperationException(name)) : Task.CompletedTask;
        }
    }
}
