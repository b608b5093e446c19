/*
 * Lets a component receive the scheduler's current activity as a SchedulerExecutionProgress.
 */
namespace FendaVia.Em2s.Execution;

public interface ISchedulerReportingExecutionProgress
{
    void ReportExecutionProgress(SchedulerExecutionProgress executionProgress);
}
