using FendaVia.Em2s.Execution;

namespace Lordetro.Em2s.Bus;

/// <summary>
/// Published when a trigger has queued a task and knows when it will queue it next.
/// </summary>
public record TaskScheduled(TaskDefinition Task, DateTime NextScheduleDate);
