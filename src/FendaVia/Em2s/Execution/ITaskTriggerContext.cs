namespace FendaVia.Em2s.Execution;

public interface ITaskTriggerContext : IEm2sServiceProvider
{
    TaskDefinition Task { get; }

    /// <summary>
    /// Runs the task now; <paramref name="nextScheduleDate"/> announces the trigger's next run.
    /// </summary>
    void QueueTask(DateTime? nextScheduleDate = default);
}
