/*
 * Loads modules from manifest files written to temporary folders, with this test assembly and its
 * ProbeModule as the module. One test starts the whole program with the probe enabled and checks
 * that it was initialized, started and listed. The other builds bare service collections to check
 * that an unknown module, bad manifests and a double registration throw. The database is reset
 * before each test.
 */
using System.Text.Json;
using FendaVia.Em2s.Runtime;
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;
using Lordetro.Em2s.Application.Foundation.Modularity;
using Microsoft.Extensions.DependencyInjection;
using Em2s.Tests.Runtime;
using static Em2s.Tests.Runtime.RuntimeHostTests;

namespace Em2s.Tests.Modularity;

/// <summary>
/// Modules loaded from their manifests, with this test assembly as the module assembly.
/// </summary>
[Collection("Database")]
public class ModularityTests
{
    /// <summary>
    /// Path of this test assembly, the default Assembly value of the manifests built here.
    /// </summary>
    private static readonly string ModuleAssembly = typeof(ModularityTests).Assembly.Location;

    public ModularityTests()
    {
        TestDatabase.Reset();
    }

    [Fact]
    public async Task EnabledModuleIsLoadedInitializedAndStartedWithTheRuntime()
    {
        string folder = ManifestFolder(Manifest());

        await using var app = await StartAsync(["--Em2s:Mode=Minimal", "--Modularity:Modules:0=probe", $"--Modularity:ModulesLocationPaths:0={folder}"], _ => { });

        var module = app.Services.GetRequiredService<ProbeModule>();
        Assert.Equal(RuntimeStatus.Operational, RuntimeHostTests.Runtime(app).Status);
        Assert.Equal("Probe", module.Name);
        Assert.True(module.Started);
        // IgnoreLicenseCheck is true because ProbeModule overrides it.
        Assert.Equal([new ModuleDescription("Probe", true)], app.Services.GetRequiredService<IModuleService>().GetModules());
    }

    [Fact]
    public void UnknownModuleOrBadManifestStopsTheLoading()
    {
        // The manifest describes Probe, so asking for Missing finds no module.
        Assert.Throws<UnknownModulesException>(() => Load("Missing", Manifest()));

        // In order: truncated JSON, a dotted name, another assembly file, no assembly, and a type
        // that does not exist in this assembly. Each one must be rejected.
        string[] badManifests =
        [
            "{ \"Name\": ",
            Manifest(name: "My.Probe"),
            Manifest(assembly: "Probe.exe"),
            Manifest(assembly: null),
            Manifest(type: typeof(ModularityTests).FullName + "+Missing")
        ];

        foreach (string manifest in badManifests)
        {
            Assert.Throws<InvalidModuleManifestException>(() => Load("Probe", manifest));
        }

        var services = new ServiceCollection().AddLogging().AddModularityInfrastructure();
        services.AddModuleService();
        // Adding the infrastructure to a collection that already has it throws.
        Assert.Throws<InvalidOperationException>(() => services.AddModularityInfrastructure());
    }

    /// <summary>
    /// Registers the options and the infrastructure, then builds the module service. Loading errors
    /// surface from this call.
    /// </summary>
    private static ModuleService Load(string module, string manifest)
    {
        string folder = ManifestFolder(manifest);
        var services = new ServiceCollection().AddLogging();
        services.Configure<ModularityOptions>(options =>
        {
            options.Modules = [module];
            options.ModulesLocationPaths = [folder];
        });

        return services.AddModularityInfrastructure().AddModuleService();
    }

    /// <summary>
    /// A new temporary folder for each call keeps the manifests of different cases apart.
    /// </summary>
    private static string ManifestFolder(string manifest)
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(folder, "probe.manifest.json"), manifest);

        return folder;
    }

    /// <summary>
    /// An empty assembly means this test assembly, while null is written as null. A null type means
    /// ProbeModule.
    /// </summary>
    private static string Manifest(string name = "Probe", string? assembly = "", string? type = null)
    {
        return JsonSerializer.Serialize(new
        {
            Name = name,
            Assembly = assembly == "" ? ModuleAssembly : assembly,
            ClrTypeFullName = type ?? typeof(ProbeModule).FullName
        });
    }

    public sealed class ProbeModule : ModuleBase
    {
        public bool Started { get; private set; }

        public override bool IgnoreLicenseCheck => true;

        public override void Initialize(RuntimeInitializationContext context)
        {
            // Registering the module instance itself lets the test resolve the same object and
            // read Started.
            context.Services.AddSingleton(this);
        }

        public override Task RuntimeStartedAsync(RuntimeStartedContext context)
        {
            Started = true;
            return Task.CompletedTask;
        }
    }
}
