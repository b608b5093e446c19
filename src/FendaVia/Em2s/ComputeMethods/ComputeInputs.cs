using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.ComputeMethods;

/// <summary>
/// Reads the inputs of the instantaneous and recurrent methods.
/// </summary>
internal static class ComputeInputs
{
    /// <summary>
    /// The values of the inputs at each time one of them has a sample in the interval. Without
    /// extension, a time counts only if every input has a sample at it; with extension, an input
    /// counts with its latest value up to that time, from before the interval too.
    /// </summary>
    public static async Task<IReadOnlyList<(DateTime Time, TValue[] Values)>> AlignAsync<TValue>(
        ComputeMethodContext context, IReadOnlyList<TimeSeriesBase<TValue>> inputs, bool extendPreviousValue)
    {
        ValidationHelper.AllItemsAreNotNull(inputs, nameof(inputs));

        var samples = new IReadOnlyList<DataSample<TValue>>[inputs.Count];
        var latest = new DataSample<TValue>?[inputs.Count];

        for (int i = 0; i < inputs.Count; i++)
        {
            samples[i] = await context.GetDataSamplesAsync(inputs[i]);
            latest[i] = extendPreviousValue ? await GetBeforeStartAsync(context, inputs[i]) : null;
        }

        var positions = new int[inputs.Count];
        var aligned = new List<(DateTime, TValue[])>();

        foreach (DateTime time in samples.SelectMany(s => s).Select(s => s.Time).Distinct().Order())
        {
            var values = new TValue[inputs.Count];
            bool isComplete = true;

            for (int i = 0; i < inputs.Count; i++)
            {
                while (positions[i] < samples[i].Count && samples[i][positions[i]].Time <= time)
                {
                    latest[i] = samples[i][positions[i]++];
                }

                if (latest[i] is { } sample && (extendPreviousValue || sample.Time == time))
                {
                    values[i] = sample.Value;
                }
                else
                {
                    isComplete = false;
                }
            }

            if (isComplete)
            {
                aligned.Add((time, values));
            }
        }

        return aligned;
    }

    /// <summary>
    /// The latest sample of <paramref name="timeSeries"/> before the interval; null when it has none.
    /// </summary>
    public static async Task<DataSample<TValue>?> GetBeforeStartAsync<TValue>(ComputeMethodContext context, TimeSeriesBase<TValue> timeSeries)
    {
        return context.StartTime == DateTime.MinValue ? null : await context.GetDataSampleAsync(timeSeries, context.StartTime.AddTicks(-1));
    }
}
