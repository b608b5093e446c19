namespace Lordetro.Em2s.Application.TimeSeries;

/// <summary>
/// A compute method type whose series are recomputed periodically when the periodic
/// computations are on; registered as a singleton.
/// </summary>
public class ScheduledComputationRegistration(Type type)
{
    public Type Type { get; } = type;
}
