namespace FendaVia.Em2s;

/// <summary>
/// Splits a parent progress into sub-progresses of equal weight: each reports its own 0..1 and
/// the parent receives the mean over all sub-progresses created so far.
/// </summary>
public class ProgressAggregator
{
    private readonly IProgress parent;
    private readonly List<decimal> values = new();

    public ProgressAggregator(IProgress? parent)
    {
        this.parent = parent ?? Progress.None;
    }

    public IProgress CreateSubProgress()
    {
        lock (values)
        {
            values.Add(0m);
            return new SubProgress(this, values.Count - 1);
        }
    }

    private void Report(int index, decimal? value, string? operation)
    {
        decimal? total = null;

        lock (values)
        {
            if (value.HasValue)
            {
                values[index] = value.Value;
                total = values.Sum() / values.Count;
            }
        }

        parent.Report(total, operation);
    }

    private sealed class SubProgress(ProgressAggregator aggregator, int index) : IProgress
    {
        public void Report(decimal? value, string? operation)
        {
            ValidationHelper.IsBetween(value, 0m, 1m, nameof(value));

            aggregator.Report(index, value, operation);
        }
    }
}
