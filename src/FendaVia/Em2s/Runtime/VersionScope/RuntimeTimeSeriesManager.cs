/*
 * Wraps a TimeSeriesManager that it builds itself from the given container manager, repository
 * manager, execution application and options. It forwards each read, save and delete operation
 * with identical arguments and cancellation token, returning the inner task without awaiting it.
 * It implements IRuntimeDisposable, the interface the version-scope managers check before
 * disposing an instance. Dispose forwards to the inner manager, so the wrapper adds lifetime
 * handling and no time-series behaviour of its own.
 */
using Microsoft.Extensions.Options;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace FendaVia.Em2s.Runtime.VersionScope
{
    internal class RuntimeTimeSeriesManager : ITimeSeriesManager, IRuntimeDisposable
    {
        #region Private Fields

        /// <summary>
        /// Private and created here, so this wrapper alone owns it and controls when it is
        /// disposed.
        /// </summary>
        private readonly TimeSeriesManager innerManager;

        #endregion Private Fields

        #region Public Constructors

        public RuntimeTimeSeriesManager
        (
            ITimeSeriesDataContainerManager containerManager,
            ITimeSeriesRepositoryManager repositoryManager,
            IExecutionApplication serviceProvider,
            IOptions<TimeSeriesManagerOptions> options)
        {
            // The execution application arrives under the parameter name serviceProvider and is
            // passed as TimeSeriesManager's third argument.
            this.innerManager = new TimeSeriesManager(containerManager, repositoryManager, serviceProvider, options);
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// The criteria, options and container pass through as given; any checking of them happens
        /// in the inner manager.
        /// </summary>
        public Task<DeletedDataSamplesResult> DeleteDataSamplesAsync(TimeSeriesDataSamplesDeletionCriteria criteria, TimeSeriesDataSamplesDeletionOptions options, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            return innerManager.DeleteDataSamplesAsync(criteria, options, dataContainer, cancellationToken);
        }

        public Task DeleteDataSamplesStatusRecordsAsync(TimeSeriesDataSamplesStatusRecordsDeletionCriteria criteria, TimeSeriesDataSamplesStatusRecordsDeletionOptions options, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            return innerManager.DeleteDataSamplesStatusRecordsAsync(criteria, options, dataContainer, cancellationToken);
        }

        /// <summary>
        /// This overload and the next differ only in the query type, instant or interval. The
        /// compiler picks between them from the argument's static type.
        /// </summary>
        public Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, InstantTimeSeriesQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            return innerManager.GetDataSamplesAsync<TValue>(timeSeries, query, dataContainer, cancellationToken);
        }

        public Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, IntervalTimeSeriesQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            return innerManager.GetDataSamplesAsync<TValue>(timeSeries, query, dataContainer, cancellationToken);
        }

        /// <summary>
        /// Reads the properties of a single series, whereas the sample methods take a list of
        /// series.
        /// </summary>
        public Task<ITimeSeriesProperties> GetPropertiesAsync<TValue>(TimeSeriesBase<TValue> timeSeries, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            return innerManager.GetPropertiesAsync<TValue>(timeSeries, dataContainer, cancellationToken);
        }

        public Task<SavedDataSamplesResult<TValue>> SaveDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesDataSamples<TValue>> timeSeriesDataSamples, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            return innerManager.SaveDataSamplesAsync<TValue>(timeSeriesDataSamples, dataContainer, cancellationToken);
        }

        /// <summary>
        /// The Task is returned as is, so a caller that does not await it will not observe a
        /// failure from the inner save.
        /// </summary>
        public Task SavePropertiesAsync<TValue>(TimeSeriesBase<TValue> timeSeries, ITimeSeriesPersistableProperties properties, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            return innerManager.SavePropertiesAsync<TValue>(timeSeries, properties, dataContainer, cancellationToken);
        }

        /// <summary>
        /// This is the only place the inner TimeSeriesManager is disposed.
        /// </summary>
        public void Dispose()
        {
            innerManager.Dispose();
        }

        #endregion Public Methods
    }
}
