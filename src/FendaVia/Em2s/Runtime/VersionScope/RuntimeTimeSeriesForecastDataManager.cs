/*
 * Wraps a TimeSeriesForecastDataManager that it builds itself from the given container and
 * repository managers. It passes each of the three forecast operations straight through with the
 * same arguments and cancellation token. It also implements IRuntimeDisposable, the interface the
 * version-scope managers check before disposing an instance, and its Dispose forwards to the inner
 * manager.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace FendaVia.Em2s.Runtime.VersionScope
{
    internal class RuntimeTimeSeriesForecastDataManager : ITimeSeriesForecastDataManager, IRuntimeDisposable
    {
        #region Private Fields

        /// <summary>
        /// Created in the constructor and never exposed, so this wrapper is its only owner and
        /// disposing the wrapper disposes it.
        /// </summary>
        private readonly TimeSeriesForecastDataManager innerManager;

        #endregion Private Fields

        #region Public Constructors

        public RuntimeTimeSeriesForecastDataManager
        (
            ITimeSeriesDataContainerManager containerManager,
            ITimeSeriesForecastDataRepositoryManager repositoryManager
        )
        {
            innerManager = new TimeSeriesForecastDataManager(containerManager, repositoryManager);
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Returns the inner task without awaiting it, so results, exceptions and cancellation come
        /// back from the inner manager unchanged.
        /// </summary>
        public Task<IReadOnlyList<TimeSeriesForecastDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, TimeSeriesForecastDataIntervalQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            return innerManager.GetDataSamplesAsync<TValue>(timeSeries, query, dataContainer, cancellationToken);
        }

        public Task<IReadOnlyList<TimeSeriesForecasts>> GetForecastsAsync(IReadOnlyList<TimeSeriesBase> timeSeries, ForecastIntervalQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            return innerManager.GetForecastsAsync(timeSeries, query, dataContainer, cancellationToken);
        }

        public Task<SavedForecastDataSamplesResult<TValue>> SaveDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesForecastDataSamples<TValue>> timeSeriesForecastDataSamples, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            return innerManager.SaveDataSamplesAsync<TValue>(timeSeriesForecastDataSamples, dataContainer, cancellationToken);
        }

        /// <summary>
        /// This is the only place the inner manager is disposed.
        /// </summary>
        public void Dispose()
        {
            innerManager.Dispose();
        }

        #endregion Public Methods
    }
}
