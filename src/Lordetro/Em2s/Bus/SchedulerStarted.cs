namespace Lordetro.Em2s.Bus;

/// <summary>
/// Published once the scheduler has registered the tasks of a started simulation.
/// </summary>
public record SchedulerStarted;
