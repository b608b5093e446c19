/*
 * Records a load, start or stop operation performed on a simulation.
 */
namespace FendaVia.Em2s.Execution;

public interface IExecutionManagerLogger
{
    void LogOperation(ExecutionSimulationOperationType operationType, Simulation simulation);
}

public enum ExecutionSimulationOperationType
{
    Load,
    Start,
    Stop
}
