/*
 * Saves two forecasts for one series, one made at T0 and one made an hour later. It then lists the
 * forecast times over an interval and reads one forecast's samples back. The manager is built
 * directly over a data container manager and a forecast repository manager on the shared test
 * database, after the tables are reset.
 */
using FendaVia.Em2s.Runtime.Database;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;

namespace Em2s.Tests.TimeSeries;

/// <summary>
/// Forecasts through TimeSeriesForecastDataManager over the PostgreSQL store.
/// </summary>
[Collection("Database")]
public class TimeSeriesForecastDataManagerTests
{
    private static readonly DateTime T0 = new(2025, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    private readonly TimeSeriesDataContainer container = new("test");
    private readonly ScalarTimeSeries timeSeries = new() { Id = Guid.NewGuid(), Name = "forecast" };
    private readonly TimeSeriesForecastDataManager manager;

    public TimeSeriesForecastDataManagerTests()
    {
        TestDatabase.Reset("time_series_data_sample", "time_series_properties", "time_series_forecast_data_sample");
        manager = new TimeSeriesForecastDataManager(new TimeSeriesDataContainerManager(),
                                                    new TimeSeriesForecastDataRepositoryManager(TestDatabase.Configuration, TestDatabase.Options));
    }

    [Fact]
    public async Task ForecastsAreListedByTheTimeTheyWereMadeAndReadBackOneByOne()
    {
        await manager.SaveDataSamplesAsync<double>(
        [
            new(timeSeries, T0, [new(T0.AddHours(1), 1), new(T0.AddHours(2), 2), new(T0.AddHours(3), 3)]),
            new(timeSeries, T0.AddHours(1), [new(T0.AddHours(2), 20)]),
        ], container);

        // The query runs from T0 to T0+1h, and both forecast times are listed, so a forecast made
        // at the end of the interval is included.
        IReadOnlyList<TimeSeriesForecasts> forecasts = await manager.GetForecastsAsync([timeSeries], new ForecastIntervalQuery(T0, T0.AddHours(1)), container);
        // The assertion shows this reads the forecast made at T0 between 2h and 3h: it gets 2 and
        // 3, not the 20 from the later forecast at 2h.
        IReadOnlyList<TimeSeriesForecastDataSamples<double>> samples = await manager.GetDataSamplesAsync<double>(
            [timeSeries], new TimeSeriesForecastDataIntervalQuery(T0, T0.AddHours(2), T0.AddHours(3)), container);

        Assert.Equal([T0, T0.AddHours(1)], forecasts.Single().ForecastTimes);
        Assert.Equal([(T0.AddHours(2), 2d), (T0.AddHours(3), 3d)], samples.Single().DataSamples.Select(sample => (sample.Time, sample.Value)));
    }
}
