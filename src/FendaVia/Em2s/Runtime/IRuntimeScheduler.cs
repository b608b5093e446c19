using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.Runtime;

/// <summary>
/// The runtime's scheduler: runs tasks on request or by their triggers, and tells which
/// configuration versions still have running tasks.
/// </summary>
public interface IRuntimeScheduler : IScheduler
{
    /// <summary>
    /// Raised with a version id when no task is running on that version anymore.
    /// </summary>
    event EventHandler<int> NoMoreTaskScheduledOnVersion;

    bool IsIdle { get; }

    string CurrentActivity { get; }

    bool HasRunningTaskOnVersion(int versionId);

    int NumberOfRunningTaskOnVersion(int versionId);

    void StopTriggersOfTasks();

    void ScheduleTasks(IExecutionContext executionContext, ScheduledTasksConfiguration configuration);

    void SubscribeExecutionProgress(ISchedulerReportingExecutionProgress progress);

    void UnsubscribeExecutionProgress(ISchedulerReportingExecutionProgress progress);

    ITaskInstance Run(IExecutionContext executionContext, LocalizableString name, ITaskWorkflowFactory workFlowFactory, RunnableTaskOptions options);

    IReadOnlyList<TaskDefinition> FindTasks(TaskCriteria criteria);
}
