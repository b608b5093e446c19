/*
 * Exercises saving, reading, deleting and property storage for scalar series through the time
 * series manager on the shared PostgreSQL database, all within one named container. Each test
 * starts from truncated tables. SaveAsync turns (hour, value) pairs into samples at whole hours
 * after T0, and Values flattens a result into (time, value) tuples for comparison. The tests index
 * results in the order the series were requested.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime.Database;
using FendaVia.Em2s.TimeSeries;
using Microsoft.Extensions.Options;

namespace Em2s.Tests.TimeSeries;

/// <summary>
/// Data samples and properties through TimeSeriesManager over the PostgreSQL store.
/// </summary>
[Collection("Database")]
public class TimeSeriesManagerTests
{
    private static readonly DateTime T0 = new(2025, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    private readonly TimeSeriesDataContainer container = new("test");
    private readonly ScalarTimeSeries first = new() { Id = Guid.NewGuid(), Name = "first" };
    private readonly ScalarTimeSeries second = new() { Id = Guid.NewGuid(), Name = "second" };
    private readonly TimeSeriesManager manager;

    public TimeSeriesManagerTests()
    {
        TestDatabase.Reset("time_series_data_sample", "time_series_properties", "time_series_forecast_data_sample");
        // NoServices answers null for every service type, so the manager runs without any extra
        // services.
        manager = new TimeSeriesManager(new TimeSeriesDataContainerManager(),
                                        new TimeSeriesRepositoryManager(TestDatabase.Configuration, TestDatabase.Options),
                                        new NoServices(),
                                        Options.Create(new TimeSeriesManagerOptions()));
    }

    [Fact]
    public async Task SavedSamplesAreReadBackByIntervalAndAtAnInstant()
    {
        await SaveAsync(first, (0, 1.5), (1, 2.5), (2, 3.5));
        await SaveAsync(second, (1, 10));

        // From T0 to T0+1h the first series returns its samples at 0h and 1h but not 2h, so both
        // bounds are inclusive. The second series returns only its 1h sample.
        IReadOnlyList<TimeSeriesDataSamples<double>> interval = await manager.GetDataSamplesAsync<double>([first, second], new IntervalTimeSeriesQuery(T0, T0.AddHours(1)), container);
        IReadOnlyList<TimeSeriesDataSamples<double>> instant = await manager.GetDataSamplesAsync<double>([first, second], new InstantTimeSeriesQuery(T0.AddMinutes(30)), container);

        Assert.Equal([(T0, 1.5), (T0.AddHours(1), 2.5)], Values(interval[0]));
        Assert.Equal([(T0.AddHours(1), 10d)], Values(interval[1]));
        // At an instant, the sample at or before it: none yet for the second series.
        Assert.Equal([(T0, 1.5)], Values(instant[0]));
        Assert.Empty(instant[1].DataSamples);
    }

    [Fact]
    public async Task SavingAtATimeAlreadyHeldReplacesTheSample()
    {
        await SaveAsync(first, (0, 1));
        // A second save at the same instant, checked below to have replaced the value 1 with 2.
        await SaveAsync(first, (0, 2));

        IReadOnlyList<TimeSeriesDataSamples<double>> samples = await manager.GetDataSamplesAsync<double>([first], new InstantTimeSeriesQuery(T0), container);

        Assert.Equal([(T0, 2d)], Values(samples[0]));
    }

    [Fact]
    public async Task DeletionRemovesOnlyTheSamplesOfTheGivenSeriesWithinThePeriod()
    {
        await SaveAsync(first, (0, 1), (1, 2), (2, 3));
        await SaveAsync(second, (1, 10));

        // Removes the first series' samples at 1h and 2h, which gives the count of 2 and leaves
        // only 0h. The second series is not named, so its 1h sample stays.
        DeletedDataSamplesResult result = await manager.DeleteDataSamplesAsync(
            new TimeSeriesDataSamplesDeletionCriteria([first], T0.AddHours(1), T0.AddHours(2)), new TimeSeriesDataSamplesDeletionOptions(), container);

        IReadOnlyList<TimeSeriesDataSamples<double>> left = await manager.GetDataSamplesAsync<double>([first, second], new IntervalTimeSeriesQuery(T0, T0.AddHours(2)), container);
        Assert.Equal(2, result.DeletedDataSamplesCount);
        Assert.Equal([(T0, 1d)], Values(left[0]));
        Assert.Single(left[1].DataSamples);
    }

    [Fact]
    public async Task PropertiesHoldTheSampleTimesAndTheLastSavedProperties()
    {
        // Read before anything is saved: both the sample times and the properties are null.
        ITimeSeriesProperties empty = await manager.GetPropertiesAsync(first, container);
        await SaveAsync(first, (0, 1), (3, 2));
        await manager.SavePropertiesAsync(first, new Unit("kW"), container);
        // The second save replaces the first, so MW is what is read back.
        await manager.SavePropertiesAsync(first, new Unit("MW"), container);

        ITimeSeriesProperties properties = await manager.GetPropertiesAsync(first, container);

        Assert.Null(empty.FirstDataSampleTime);
        Assert.Null(empty.PersistableProperties);
        Assert.Equal(T0, properties.FirstDataSampleTime);
        // The first and last times, 0h and 3h, come from the saved samples, not from the saved
        // properties.
        Assert.Equal(T0.AddHours(3), properties.LastDataSampleTime);
        Assert.Equal(new Unit("MW"), properties.PersistableProperties);
    }

    private Task SaveAsync(ScalarTimeSeries timeSeries, params (int Hour, double Value)[] samples)
    {
        return manager.SaveDataSamplesAsync(
            [new TimeSeriesDataSamples<double>(timeSeries, samples.Select(sample => new DataSample<double>(T0.AddHours(sample.Hour), sample.Value)).ToArray())], container);
    }

    private static (DateTime, double)[] Values(TimeSeriesDataSamples<double> samples) =>
        samples.DataSamples.Select(sample => (sample.Time, sample.Value)).ToArray();

    /// <summary>
    /// A record compares by value, which lets Assert.Equal match a new Unit("MW") against the one
    /// read back.
    /// </summary>
    private sealed record Unit(string Name) : ITimeSeriesPersistableProperties;

    private sealed class NoServices : IEm2sServiceProvider
    {
        public object? TryGetService(Type serviceType) => null;
    }
}
