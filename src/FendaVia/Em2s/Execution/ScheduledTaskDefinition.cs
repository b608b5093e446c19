namespace FendaVia.Em2s.Execution;

/// <summary>
/// A task that a module or service asks to schedule when a simulation starts.
/// </summary>
public class ScheduledTaskDefinition
{
    /// <summary>
    /// A null factory is accepted here; the scheduler rejects it when the task is scheduled.
    /// </summary>
    public ScheduledTaskDefinition(LocalizableString name, ITaskWorkflowFactory? workflowFactory, ScheduledTaskOptions options)
    {
        ValidationHelper.IsNotNull(name, nameof(name));
        ValidationHelper.IsNotNull(options, nameof(options));

        Name = name;
        WorkflowFactory = workflowFactory;
        Options = options;
    }

    public LocalizableString Name { get; }

    public ITaskWorkflowFactory? WorkflowFactory { get; }

    public ScheduledTaskOptions Options { get; }
}
