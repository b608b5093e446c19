/*
 * The states of a task instance: running, succeeded, failed or canceled.
 */
namespace FendaVia.Em2s.Execution;

public enum TaskInstanceStatus
{
    Running,
    Succeeded,
    Failed,
    Canceled
}
