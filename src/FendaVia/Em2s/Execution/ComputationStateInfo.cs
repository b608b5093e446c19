/*
 * A mutable holder of a computation state, shared by reference so every holder sees changes.
 */
namespace FendaVia.Em2s.Execution;

public sealed class ComputationStateInfo
{
    public ComputationStateInfo(ComputationState state)
    {
        State = state;
    }

    public ComputationState State { get; set; }
}
