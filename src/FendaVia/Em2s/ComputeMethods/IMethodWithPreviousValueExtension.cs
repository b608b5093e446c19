namespace FendaVia.Em2s.ComputeMethods;

/// <summary>
/// A method that can hold the previous value of a source where the source has no sample.
/// </summary>
public interface IMethodWithPreviousValueExtension
{
    bool ExtendPreviousValue { get; set; }
}
