using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.Runtime.Configuration;
using Lordetro.Em2s.Application.Audit;
using Lordetro.Em2s.Application.Configurator;

public partial class Program
{
    public static void Main(string[] args)
    {
        CreateApplication(args, runtime => runtime.EnableLicenseCheck()).Run();
    }

    /// <summary>
    /// Builds the program as it runs; the runtime setup is given by the caller so that tests can
    /// build the same host behind the licence check.
    /// </summary>
    internal static WebApplication CreateApplication(string[] args, Action<Em2sRuntimeOptions> setupRuntime)
    {
        var builder = WebApplication.CreateBuilder(args);

        builder.Services.AddEm2sRuntime(builder.Configuration, setupRuntime);
        builder.Services.AddAuditLog();
        builder.Services.AddAuditLogDependencies();

        var initialization = new RuntimeInitializationContext(builder.Services, builder.Configuration);
        initialization.RegisterConfigurationVersionAuditLogTypes();

        var app = builder.Build();

        app.MapHealthChecks("/health");

        return app;
    }
}
