/*
 * Builds a site with one logger, saves both to the current configuration version, applies that
 * version and writes time series samples. It then reads the acquisition table and its exports
 * through the running program. The logger's six series cover a connector whose fault series ends
 * at 0, one whose fault series ends at 2, a connector without a fault series, a source with no
 * connector, a series with no source and a battery series. Only the three series with a connector
 * end up as rows, and the battery's last value fills the battery column of each row.
 */
using System.Text;
using ClosedXML.Excel;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime.Services;
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.Application.Hierarchy;
using Lordetro.Em2s.Application.Monitoring.Acquisition;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using static Em2s.Tests.Runtime.RuntimeHostTests;

namespace Em2s.Tests.Monitoring;

/// <summary>
/// The acquisition table of a site and its exports, through the program's host, with a logger whose
/// series three connectors acquire, as a module would configure them.
/// </summary>
[Collection("Database")]
public class AcquisitionTests
{
    /// <summary>
    /// Sample times are built from this value and compared exactly with what is read back.
    /// </summary>
    private readonly DateTime now = DateTime.UtcNow.RoundToSeconds();
    private readonly Site site = new() { Name = "North" };
    private readonly Logger logger;
    /// <summary>
    /// okFault is the fault series of the Main connector, and its last sample is 0. badFault
    /// belongs to Radio, and its last sample is 2.
    /// </summary>
    private readonly ScalarTimeSeries okFault = Series("Main fault");
    private readonly ScalarTimeSeries badFault = Series("Radio fault");
    private readonly ScalarTimeSeries flow;
    private readonly ScalarTimeSeries pressure;

    public AcquisitionTests()
    {
        TestDatabase.Reset("audit_log", "simulation", "configuration_entity", "configuration_version",
                           "time_series_data_sample", "time_series_properties", "time_series_forecast_data_sample");
        // Flow has the Main connector and the quantity Flow; Pressure has the Radio connector.
        flow = Series("Flow", new Connector { Id = Guid.NewGuid(), Name = "Main", ExecutionFaultTimeSeries = okFault }, "Flow");
        pressure = Series("Pressure", new Connector { Id = Guid.NewGuid(), Name = "Radio", ExecutionFaultTimeSeries = badFault }, "Pressure");
        var battery = Series("Battery");
        // The BatteryLevel tag makes this series' last value, 80, the logger's battery level in
        // every row.
        battery.Tags = ["BatteryLevel"];
        // Level has a connector with no fault series, Unplugged has a source with no connector and
        // Manual has no source. The battery series is last, which Series[^1] relies on.
        logger = new Logger
        {
            Name = "Logger", Parent = site,
            Series = [flow, pressure, Series("Level", new Connector { Id = Guid.NewGuid(), Name = "Silent" }), Series("Unplugged", null), Series("Manual"), battery],
        };
    }

    [Fact]
    public async Task TableListsEachConnectorSeriesWithConnectorStatusLastAcquisitionAndDelay()
    {
        await using var app = await StartWithSiteAsync();

        var rows = (await app.Services.GetRequiredService<IAcquisitionService>().GetAcquisitionsAsync(new() { HierarchyNodeId = site.Id }, default))
            .OrderBy(row => row.TimeSeriesName).ToList();

        // Worked cases with the one-hour warning threshold: Flow's last sample is two hours old,
        // so Warning; Pressure's is eight days old, so Error; Level has none, so Unknown. Main's
        // fault value 0 gives OK, Radio's 2 gives Warning, and Silent, with no fault series, gives
        // Unknown.
        Assert.Equal([("Flow", AcquisitionStatus.OK, "OK", "Main", AcquisitionDelayStatus.Warning),
                      ("Level", AcquisitionStatus.Unknown, "Unknown", "Silent", AcquisitionDelayStatus.Unknown),
                      ("Pressure", AcquisitionStatus.Warning, "Warning", "Radio", AcquisitionDelayStatus.Error)],
                     rows.Select(row => (row.TimeSeriesName, row.AcquisitionStatus, row.AcquisitionStatusDisplay, row.Source, row.AcquisitionDelayStatus)));
        Assert.All(rows, row => Assert.Equal((logger.Id, "Logger", typeof(Logger).FullName, "Logger", 80.0), (row.EntityId, row.EntityName, row.EntityType, row.EntityTypeDisplayName, row.EquipmentBatteryLevel)));
        // The later of Flow's two samples is its last acquisition.
        Assert.Equal((now.AddHours(-2), "Flow"), (rows[0].LastDataSampleTime, rows[0].Quantity));
        // The range allows for the time spent between writing the samples and reading the table.
        Assert.InRange(rows[0].DurationSinceLastValue!.Value, TimeSpan.FromHours(2) - TimeSpan.FromSeconds(1), TimeSpan.FromHours(2.1));
        Assert.Null(rows[1].LastDataSampleTime);
    }

    [Fact]
    public async Task ExportWritesTheRowsMatchingTheFiltersAsXlsxAndCsv()
    {
        await using var app = await StartWithSiteAsync();
        var service = app.Services.GetRequiredService<IAcquisitionService>();
        using var xlsx = new MemoryStream();
        using var csv = new MemoryStream();

        // Only OK and Warning rows pass, so Level, which is Unknown, is left out of the workbook.
        var xlsxName = await service.ExportAcquisitionsAsync(xlsx, new()
        {
            HierarchyNodeId = site.Id,
            Format = AcquisitionExportFormat.Xlsx,
            Filters = new() { StatusFilters = [new(AcquisitionStatus.OK), new(AcquisitionStatus.Warning)], QuantityFilters = [], TypeFilters = [new("")] },
        }, default);
        // No filters, so the CSV holds all three rows.
        var csvName = await service.ExportAcquisitionsAsync(csv, new() { HierarchyNodeId = site.Id, Format = AcquisitionExportFormat.Csv }, default);

        Assert.Matches(@"^Acquisitions_\d+\.xlsx$", xlsxName);
        Assert.Matches(@"^Acquisitions_\d+\.csv$", csvName);
        using var workbook = new XLWorkbook(xlsx);
        var sheet = workbook.Worksheet(1);
        // Header cells of columns 1, 3, 6 and 7.
        Assert.Equal(["Entity", "Time series", "Status", "Last acquisition"], new[] { 1, 3, 6, 7 }.Select(c => sheet.Cell(1, c).GetString()));
        Assert.Equal(["Flow", "Pressure"], new[] { 2, 3 }.Select(r => sheet.Cell(r, 3).GetString()).Order());
        // Row 4 is empty: the sheet holds a header and two data rows.
        Assert.True(sheet.Cell(4, 1).IsEmpty());
        Assert.Contains(now.AddHours(-2), new[] { 2, 3 }.Select(r => sheet.Cell(r, 7).GetDateTime()));
        // Lines end in CRLF, and the third field of each data line is the series name.
        var lines = Encoding.UTF8.GetString(csv.ToArray()).Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
        Assert.StartsWith("Entity,Type,Time series,Quantity,Source,Status,Last acquisition,Delay", lines[0]);
        Assert.Equal(["Flow", "Level", "Pressure"], lines.Skip(1).Select(line => line.Split(',')[2]).Order());
    }

    /// <summary>
    /// Starts the program with a one-hour delay warning threshold and Site as the hierarchy root
    /// type. It then saves the site and logger, applies the version and writes samples into the
    /// data container of the current execution context's simulation.
    /// </summary>
    private async Task<WebApplication> StartWithSiteAsync()
    {
        var app = await StartAsync(["--Em2s:AcquisitionOptions:DurationSinceLastAcquisition:WarningThresholdTimespan=01:00:00"],
            runtime => runtime.Services.AddSingleton(new HierarchyRootEntityRegistration(typeof(Site))));
        var configuration = app.Services.GetRequiredService<IConfigurationApplication>();
        using (IConfigurationRepository repository = configuration.RepositoriesFactory.CreateConfigurationRepository(configuration.VersionManager.GetCurrent()!))
        {
            repository.Save([site, logger]);
        }

        // Any error in applying the saved configuration fails the test before samples are written.
        Assert.False((await app.Services.GetRequiredService<IRuntimeVersionManager>().ApplyAsync()).HasErrors);
        var store = app.Services.GetRequiredService<IExecutionManager>().CurrentContext!;
        var container = app.Services.GetRequiredService<ITimeSeriesDataContainerManager>().GetDataContainer(store.Simulation);
        // Flow gets two samples so the later one must win. The fault and battery series get one
        // sample each, an hour old.
        await store.GetService<ITimeSeriesManager>().SaveDataSamplesAsync(
        [
            Samples(flow, (now.AddHours(-3), 1), (now.AddHours(-2), 2)),
            Samples(pressure, (now.AddDays(-8), 3)),
            Samples(okFault, (now.AddHours(-1), 0)),
            Samples(badFault, (now.AddHours(-1), 2)),
            Samples(logger.Series[^1], (now.AddHours(-1), 80)),
        ], container);

        return app;
    }

    /// <summary>
    /// Wraps (time, value) pairs as double samples of one series.
    /// </summary>
    private static TimeSeriesDataSamples<double> Samples(ScalarTimeSeries series, params (DateTime Time, double Value)[] samples)
    {
        return new TimeSeriesDataSamples<double>(series, samples.Select(s => new DataSample<double>(s.Time, s.Value)).ToArray());
    }

    private static ScalarTimeSeries Series(string name)
    {
        return new ScalarTimeSeries { Id = Guid.NewGuid(), Name = name };
    }

    /// <summary>
    /// The source is set even when the connector is null, as for Unplugged; the quantity is set
    /// only when a name is given.
    /// </summary>
    private static ScalarTimeSeries Series(string name, Connector? connector, string? quantity = null)
    {
        var series = Series(name);
        series.Source = new ConnectorSource { DataConnector = connector };
        series.Quantity = quantity is null ? null : new Quantity { Name = quantity };
        return series;
    }

    /// <summary>
    /// Each entity gets a new Id when built, which the rows and the site filter rely on.
    /// </summary>
    public sealed class Site : EntityBase
    {
        public Site() => Id = Guid.NewGuid();
    }

    public sealed class Logger : EntityBase
    {
        public Logger() => Id = Guid.NewGuid();

        public List<ScalarTimeSeries> Series { get; set; } = [];
    }

    /// <summary>
    /// Source type that exposes its connector through IDataConnectorTimeSeriesSource; DataConnector
    /// may be null.
    /// </summary>
    public sealed class ConnectorSource : TimeSeriesSourceBase, IDataConnectorTimeSeriesSource
    {
        public Connector? DataConnector { get; set; }
    }
}
