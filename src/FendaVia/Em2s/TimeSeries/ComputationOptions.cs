namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// The computation settings ("Em2s:ComputationOptions").
/// </summary>
public class ComputationOptions
{
    public const string Key = "Em2s:ComputationOptions";

    /// <summary>
    /// What a new compute method is given for extending the previous value of its sources.
    /// </summary>
    public bool DefaultExtendPreviousValue { get; set; }

    public PeriodicComputationsOptions PeriodicComputations { get; set; } = new();
}

/// <summary>
/// The scheduled recomputation of the series whose compute method is registered for it.
/// </summary>
public class PeriodicComputationsOptions
{
    public bool ForcePeriodicComputations { get; set; }

    /// <summary>
    /// Every day (1.00:00:00) or every 1, 2, 3, 4, 6, 8 or 12 hours.
    /// </summary>
    public TimeSpan RecomputationPeriod { get; set; }

    /// <summary>
    /// The shift of the occurrences from midnight UTC.
    /// </summary>
    public TimeSpan RecomputationPeriodOffset { get; set; }
}
