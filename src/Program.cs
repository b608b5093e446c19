/*
 * Builds and runs the web host. CreateApplication registers the runtime, modules and application
 * services on a WebApplicationBuilder, then runs initialization steps on the same service
 * collection, builds the app and adds its middleware and endpoints. Main passes a runtime setup
 * that turns on the licence check with module checking. One ModuleService instance serves two
 * phases: it registers modules into the runtime options and later initializes them alongside the
 * built-in initialization steps.
 */
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.Runtime.Configuration;
using FendaVia.Em2s.Runtime.License;
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.Application;
using Lordetro.Em2s.Application.Audit;
using Lordetro.Em2s.Application.Configurator;
using Lordetro.Em2s.Application.Entities.Templating;
using Lordetro.Em2s.Application.EntityComment;
using Lordetro.Em2s.Application.Extensions;
using Lordetro.Em2s.Application.Foundation;
using Lordetro.Em2s.Application.Foundation.Compute;
using Lordetro.Em2s.Application.Foundation.Authorization;
using Lordetro.Em2s.Application.Foundation.Configuration;
using Lordetro.Em2s.Application.Foundation.DataScience;
using Lordetro.Em2s.Application.Foundation.Hierarchy;
using Lordetro.Em2s.Application.Foundation.MessageArea;
using Lordetro.Em2s.Application.Foundation.Modularity;
using Lordetro.Em2s.Application.Foundation.Monitoring.Acquisition;
using Lordetro.Em2s.Application.Foundation.UserManagement;
using Lordetro.Em2s.Application.Notification;
using Lordetro.Em2s.Application.Notification.Template;
using Lordetro.Em2s.Application.Settings;
using Lordetro.Em2s.Application.TimeSeries;
using Lordetro.Em2s.Identity;

public partial class Program
{
    public static void Main(string[] args)
    {
        // Run blocks until the host shuts down.
        CreateApplication(args, runtime => runtime.EnableLicenseCheck(checkModules: true)).Run();
    }

    /// <summary>
    /// Builds the program as it runs; the runtime setup is given by the caller so that tests can
    /// build the same host behind the licence check.
    /// </summary>
    internal static WebApplication CreateApplication(string[] args, Action<Em2sRuntimeOptions> setupRuntime)
    {
        var builder = WebApplication.CreateBuilder(args);

        builder.Services.Configure<ModularityOptions>(builder.Configuration.GetSection(ModularityOptions.Key));
        builder.Services.AddModularityInfrastructure();
        // Kept in a local so that the runtime-options callback and the later InitializeModules
        // call work on the same instance.
        ModuleService modules = builder.Services.AddModuleService();

        builder.Services.AddEm2sRuntime(builder.Configuration, runtime =>
        {
            // Modules register into the runtime options before the caller's setup runs on them.
            modules.RegisterModules(runtime);
            setupRuntime(runtime);
        });
        // The stateless runtime is added only when this setting reads true; a missing key gives
        // false.
        if (builder.Configuration.GetValue<bool>(StatelessRuntimeServiceCollectionExtensions.SettingKey))
        {
            builder.Services.AddStatelessRuntime();
        }

        builder.Services.Configure<ComputationOptions>(builder.Configuration.GetSection(ComputationOptions.Key));
        builder.Services.AddDeferredSampleService();
        builder.Services.AddAuditLog();
        builder.Services.AddAuditLogDependencies();
        builder.Services.AddEm2sIdentityAuthentication(builder.Configuration);
        builder.Services.AddEm2sAuthorization();
        builder.Services.AddUserManagement(builder.Configuration);
        builder.Services.AddCurrentUserProfilePermissionCache();
        builder.Services.AddUserSettings();
        builder.Services.AddSignalR();
        builder.Services.AddMessageArea();
        builder.Services.AddMessageAreaDependencies();
        builder.Services.AddLicenseExpirationWatchdog();
        builder.Services.AddDefaultNotificationTemplate();
        builder.Services.AddNotificationTemplateFolder(builder.Configuration);
        builder.Services.AddHierarchyFiltering();
        // The factory wraps each scalar series in a new ScalarTimeSeriesDataSource.
        builder.Services.AddScalarTimeSeriesDataSourceProvider(series => new ScalarTimeSeriesDataSource(series));
        builder.Services.AddEntityTemplating();
        builder.Services.AddEntityComment(builder.Configuration);
        builder.Services.AddEntityCommentRepository();
        builder.Services.AddAcquisition();
        builder.Services.AddModelRunnerClientFactory();

        // The context wraps the builder's own service collection and configuration, so everything
        // registered through it must happen before Build. The built-in steps run before the
        // modules are initialized.
        var initialization = new RuntimeInitializationContext(builder.Services, builder.Configuration);
        initialization.RegisterConfigurationVersionAuditLogTypes();
        initialization.RegisterUserManagementAuditLogs();
        initialization.RegisterEntityCommentAuditLogTypes();
        initialization.AddConfigurationDefaultValueProcessorMechanism();
        initialization.RegisterComputeMethodsToSchedule();
        initialization.RegisterDefaultHierarchyBuilders();
        modules.InitializeModules(initialization);

        // After Build the service collection is read-only, so no registration may follow this
        // line.
        var app = builder.Build();

        // Authentication runs first, so the two middleware added after it see the request's
        // signed-in user rather than an anonymous one.
        app.UseAuthentication();
        app.UseMiddleware<UserAuthorizationInfoMiddleware>();
        app.UseMiddleware<CurrentUserProfilesByNodeCacheMiddleware>();
        app.MapHealthChecks("/health");
        // The hub relies on the SignalR services added by AddSignalR above.
        app.MapHub<MessageAreaHub>("/hubs/message-area");

        return app;
    }
}
