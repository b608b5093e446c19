namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// What the data store knows of one series.
/// </summary>
public interface ITimeSeriesProperties
{
    DateTime? FirstDataSampleTime { get; }

    DateTime? LastDataSampleTime { get; }

    /// <summary>
    /// The properties last saved for the series; null if none were.
    /// </summary>
    ITimeSeriesPersistableProperties? PersistableProperties { get; }
}
