/*
 * The state of one computation; None, the first member, is the default value.
 */
namespace FendaVia.Em2s.Execution;

public enum ComputationState
{
    None,
    Running,
    Computed,
    Failed,
}
