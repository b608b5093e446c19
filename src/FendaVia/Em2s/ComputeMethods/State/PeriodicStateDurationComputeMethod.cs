using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.ComputeMethods.State;

/// <summary>
/// For each period, counted in UTC from midnight, how many seconds the source spent in a state:
/// the source holds each value until its next sample. A sample is written at the start of each
/// period that ends within the computed interval.
/// </summary>
public class PeriodicStateDurationComputeMethod : ComputeMethodBase, IMethodWithPreviousValueExtension
{
    public ScalarTimeSeries? Source { get; set; }

    /// <summary>
    /// The source value counted as the state.
    /// </summary>
    public double State { get; set; }

    public TimeSpan Period { get; set; } = TimeSpan.FromHours(1);

    /// <summary>
    /// Whether the value the source held before a period counts from the period's start;
    /// otherwise the time before the first sample of the computed periods is not in the state.
    /// </summary>
    public bool ExtendPreviousValue { get; set; }

    public override IEnumerable<TimeSeriesBase> GetSources() => Source is null ? [] : [Source];

    public override async Task ComputeAsync(ComputeMethodContext context)
    {
        ValidationHelper.IsNotNull(context, nameof(context));
        ValidationHelper.IsTrue(Period > TimeSpan.Zero, nameof(Period));

        ScalarTimeSeries source = Source ?? throw new InvalidOperationException($"The state duration of '{context.Target.Name}' ({context.Target.Id}) has no source.");
        DateTime firstPeriod = context.StartTime.Date.AddTicks((context.StartTime - context.StartTime.Date).Ticks / Period.Ticks * Period.Ticks);
        long periodCount = (context.EndTime - firstPeriod).Ticks / Period.Ticks;

        if (periodCount <= 0)
        {
            return;
        }

        DateTime end = firstPeriod.AddTicks(periodCount * Period.Ticks);
        IReadOnlyList<DataSample<double>> samples = await context.GetDataSamplesAsync(source, firstPeriod, end);
        double? value = ExtendPreviousValue ? (await context.GetDataSampleAsync(source, firstPeriod))?.Value : null;
        var results = new List<DataSample<double>>();
        int index = 0;

        for (DateTime periodStart = firstPeriod; periodStart < end; periodStart += Period)
        {
            DateTime periodEnd = periodStart + Period;
            DateTime from = periodStart;
            double seconds = 0;

            for (; index < samples.Count && samples[index].Time < periodEnd; index++)
            {
                seconds += value == State ? (samples[index].Time - from).TotalSeconds : 0;
                value = samples[index].Value;
                from = samples[index].Time;
            }

            seconds += value == State ? (periodEnd - from).TotalSeconds : 0;
            results.Add(new DataSample<double>(periodStart, seconds));
        }

        await context.SaveDataSamplesAsync(results);
    }
}
