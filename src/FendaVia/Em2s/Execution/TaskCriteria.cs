/*
 * An empty class; it declares no members and holds no state.
 */
namespace FendaVia.Em2s.Execution;

public class TaskCriteria
{
}
