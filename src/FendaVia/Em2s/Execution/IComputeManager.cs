namespace FendaVia.Em2s.Execution;

/// <summary>
/// Computes the time series of a started simulation.
/// </summary>
public interface IComputeManager
{
    ComputationStateInfo State { get; }

    ComputeResults Compute(ComputeOptionsBase options);
}
