namespace FendaVia.Em2s.Execution;

/// <summary>
/// Passes each step of a simulation's life on to the modules.
/// </summary>
public interface IExecutionApplicationModuleManager
{
    void Loading(ExecutionApplicationLoadingContext context);

    void Loaded(ExecutionApplicationLoadedContext context);

    void Starting(ExecutionApplicationStartingContext context);

    void Started(ExecutionApplicationModuleStartedContext context);

    void Closing(ExecutionApplicationClosingContext context);
}
