/*
 * Seeds numeric time series that have a source default value but no stored samples yet. It
 * refreshes sample times for those series and keeps the ones still without a first sample. Each
 * one gets one sample at a time taken from its data connector's first-acquisition start time, or
 * the Unix epoch when there is no connector. The samples are saved in one batch to the
 * simulation's data container. Only after that save is awaited is an observed compute appended for
 * each series over that single instant.
 */
using Microsoft.Extensions.Logging;
using Lordetro.Em2s.Application.TimeSeries;
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;

namespace Lordetro.Em2s.Application.Foundation.Core;

internal class TimeSeriesSourceDefaultValueManager
{
    private readonly ILogger<TimeSeriesSourceDefaultValueManager> logger;
    private readonly ITimeService timeService;
    private readonly IEntityStore entityStore;
    private readonly ITimeSeriesManager timeSeriesManager;
    private readonly IComputeDispatcherSessionFactory computeDispatcherSessionFactory;
    private readonly ITimeSeriesDataContainerManager dataContainerManager;

    /// <summary>
    /// Sample time used when the series source has no data connector.
    /// </summary>
    private readonly DateTime fallbackSampleTimeUtc;

    public TimeSeriesSourceDefaultValueManager(
        ILogger<TimeSeriesSourceDefaultValueManager> logger,
        ITimeService timeService,
        IEntityStore entityStore,
        ITimeSeriesManager timeSeriesManager,
        IComputeDispatcherSessionFactory computeDispatcherSessionFactory,
        ITimeSeriesDataContainerManager dataContainerManager)
    {
        this.logger = logger;
        this.timeService = timeService;
        this.entityStore = entityStore;
        this.timeSeriesManager = timeSeriesManager;
        this.computeDispatcherSessionFactory = computeDispatcherSessionFactory;
        this.dataContainerManager = dataContainerManager;

        fallbackSampleTimeUtc = DateTime.UnixEpoch;
    }

    public async Task ApplyAsync()
    {
        logger.LogInformation("Manage time series default value...");

        var dataContainer = dataContainerManager.GetDataContainer(entityStore.Simulation);
        var timeSeriesWithMissingDefaultValue = await GetTimeSeriesWithMissingDefaultValueAsync(dataContainer);

        logger.LogInformation("{NbTimeSeriesDefaultValue} time series with missing default value found.",
            timeSeriesWithMissingDefaultValue.Count);

        // When nothing is missing, no samples are saved and no dispatcher session is created.
        if (timeSeriesWithMissingDefaultValue.Any())
        {
            var timeSeriesDataSamples = timeSeriesWithMissingDefaultValue
                                       .Select(
                                           series =>
                                           {
                                               // Item1 is the series, Item2 the sample time and
                                               // Item3 the default value.
                                               var dataSample = new DataSample<double>(series.Item2, series.Item3);
                                               return new TimeSeriesDataSamples<double>(series.Item1, new[] { dataSample });
                                           })
                                       .ToList();

            await timeSeriesManager.SaveDataSamplesAsync(timeSeriesDataSamples, dataContainer);

            logger.LogInformation("Time series default value saved.");

            // The session is disposed when the method ends, after all computes have been appended.
            using var dispatcherSession = computeDispatcherSessionFactory.Create(logger);

            foreach (var timeSeries in timeSeriesWithMissingDefaultValue)
            {
                // Start and end are both the sample time, so each compute covers only the seeded
                // instant.
                dispatcherSession.AppendObservedCompute(timeSeries.Item2, timeSeries.Item2, timeSeries.Item1);
            }
        }
    }

    private async Task<IReadOnlyCollection<(TimeSeriesBase<double>, DateTime, double)>>
        GetTimeSeriesWithMissingDefaultValueAsync(TimeSeriesDataContainer dataContainer)
    {
        // This rounded time is the reference passed to each connector's acquisition strategy
        // below.
        var nowUtc = DateTimeHelper.RoundToSeconds(timeService.GetCurrentUtcTime());

        var timeSeriesWithDefaultValue = entityStore.GetEntities<TimeSeriesBase<double>>()
                                                    .Where(ts => ts.Source?.SourceDefaultValue != null)
                                                    .ToList();
        // The refresh must come first, because the filter below relies on FirstDataSampleTime to
        // reflect what is already stored.
        await timeSeriesManager.RefreshDataSampleTimesAsync(timeSeriesWithDefaultValue, dataContainer);

        return timeSeriesWithDefaultValue
                          .Where(ts => !ts.FirstDataSampleTime.HasValue)
                          .Select(
                              ts =>
                              {
                                  // Both null-forgiving operators rely on the SourceDefaultValue
                                  // filter applied above.
                                  var defaultValue = ts.Source!.SourceDefaultValue!.Value;

                                  DateTime sampleTime = fallbackSampleTimeUtc;
                                  
                                  if (ts.Source is IDataConnectorTimeSeriesSource { DataConnector: not null } dataConnectorTimeSeriesSource)
                                  {
                                      sampleTime = dataConnectorTimeSeriesSource.DataConnector.FirstAcquisitionStrategy
                                                                                .GetStartTime(
                                                                                     nowUtc);

                                      // Moves the sample one second earlier, so a start of
                                      // 08:00:00 gives 07:59:59. MinValue is skipped because
                                      // AddSeconds(-1) on it would throw
                                      // ArgumentOutOfRangeException.
                                      if (sampleTime != DateTime.MinValue)
                                      {
                                          sampleTime = sampleTime.AddSeconds(-1);
                                      }
                                  }
                                  
                                  if (logger.IsEnabled(LogLevel.Debug))
                                  {
                                      logger.LogDebug("Time series with missing default value found. [Id: {TimeSeriesId}] [Name: {TimeSeriesName}] [SampleTime: {TimeSeriesDefaultSampleTime}] [SampleValue: {TimeSeriesDefaultSampleValue}]",
                                                      ts.Id, ts.Name, sampleTime, defaultValue);
                                  }

                                  return (ts, sampleTime, defaultValue);
                              }).ToList();
    }
}
