/*
 * Immutable result stating whether execution may proceed, with an optional error message.
 */
namespace Lordetro.Em2s.Application.Foundation.Tasks;

public record ExclusiveExecutionResult( 
    bool CanExecute,
    string? ErrorMessage)
{
    /// <summary>
    /// One cached instance, reused on each access, with CanExecute true and no message.
    /// </summary>
    public static ExclusiveExecutionResult Success { get; } = new(true, null);
}
