namespace FendaVia.Em2s.Execution;

/// <summary>
/// Stores the execution-time state of a simulation's entities.
/// </summary>
public interface IExecutionRepository
{
    void Fill(IReadOnlyEntitiesCollection entities);
}
