/*
 * Records the series by a copy of its identifier and name rather than by reference. It pairs them
 * with the exception that stopped the series: either the compute method's own, or one naming a
 * source that was not computed.
 */
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Execution;

/// <summary>
/// A series a computation could not compute, and why.
/// </summary>
public sealed class ComputeManagerFaultedTimeSeries
{
    public ComputeManagerFaultedTimeSeries(TimeSeriesBase timeSeries, Exception exception)
    {
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
        ValidationHelper.IsNotNull(exception, nameof(exception));

        Id = timeSeries.Id;
        Name = timeSeries.Name;
        Exception = exception;
    }

    public Guid Id { get; }

    public string? Name { get; }

    public Exception Exception { get; }
}
