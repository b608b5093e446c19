using System.Text.Json.Serialization;

namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Where the samples of a measured series come from; modules derive their kinds of source.
/// </summary>
[JsonConverter(typeof(TypeNameJsonConverter<TimeSeriesSourceBase>))]
public abstract class TimeSeriesSourceBase
{
    /// <summary>
    /// The value the series holds before its source gives the first sample; null for none.
    /// </summary>
    public double? SourceDefaultValue { get; set; }
}
