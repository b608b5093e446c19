using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.ComputeMethods;

/// <summary>
/// A method whose value at a time is computed from its inputs' values at that same time, at
/// every time one of the inputs has a sample.
/// </summary>
public abstract class InstantaneousComputeMethodBase<T> : ComputeMethodBase
{
    /// <summary>
    /// Whether an input without a sample at a time counts with its previous value; otherwise
    /// the time is left out.
    /// </summary>
    public bool BaseExtendPreviousValue { get; set; }

    public override IEnumerable<TimeSeriesBase> GetSources() => GetInputs();

    public override async Task ComputeAsync(ComputeMethodContext context)
    {
        ValidationHelper.IsNotNull(context, nameof(context));

        IReadOnlyList<(DateTime Time, T[] Values)> aligned = await ComputeInputs.AlignAsync(context, GetInputs(), BaseExtendPreviousValue);

        await context.SaveDataSamplesAsync(aligned.Select(input => new DataSample<T>(input.Time, Compute(input.Values))).ToArray());
    }

    protected abstract IReadOnlyList<TimeSeriesBase<T>> GetInputs();

    /// <summary>
    /// The method's value from the inputs' values, in the order of <see cref="GetInputs"/>.
    /// </summary>
    protected abstract T Compute(IReadOnlyList<T> values);
}
