/*
 * A marker interface; it declares no members.
 */
namespace FendaVia.Em2s.Execution;

public interface ISchedulerEvent
{
}
