namespace FendaVia.Em2s.Execution;

/// <summary>
/// Creates the workflow of one task instance from the service provider of the instance's
/// execution context.
/// </summary>
public delegate ITaskWorkflow ITaskWorkflowFactory(IServiceProvider serviceProvider);
