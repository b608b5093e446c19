using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.ComputeMethods;

/// <summary>
/// A method whose value at a time is computed from its own previous value and its inputs'
/// values at that time (a running total, for instance), at every time one of the inputs has a
/// sample.
/// </summary>
public abstract class RecurrentComputeMethodBase<T> : ComputeMethodBase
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

        var target = context.Target as TimeSeriesBase<T>
            ?? throw new InvalidOperationException($"The time series '{context.Target.Name}' ({context.Target.Id}) does not hold values of type {typeof(T).Name}.");
        IReadOnlyList<(DateTime Time, T[] Values)> aligned = await ComputeInputs.AlignAsync(context, GetInputs(), BaseExtendPreviousValue);
        DataSample<T>? previous = await ComputeInputs.GetBeforeStartAsync(context, target);
        var results = new List<DataSample<T>>(aligned.Count);

        foreach ((DateTime time, T[] values) in aligned)
        {
            previous = new DataSample<T>(time, Compute(previous, values));
            results.Add(previous);
        }

        await context.SaveDataSamplesAsync(results);
    }

    protected abstract IReadOnlyList<TimeSeriesBase<T>> GetInputs();

    /// <summary>
    /// The method's value from its previous one (null before the first the target holds) and
    /// the inputs' values, in the order of <see cref="GetInputs"/>.
    /// </summary>
    protected abstract T Compute(DataSample<T>? previous, IReadOnlyList<T> values);
}
