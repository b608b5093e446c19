using FendaVia.Em2s.Runtime.Configuration;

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

        var app = builder.Build();

        app.MapHealthChecks("/health");

        return app;
    }
}
