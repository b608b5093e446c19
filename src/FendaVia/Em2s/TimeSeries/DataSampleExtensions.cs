namespace FendaVia.Em2s.TimeSeries;

public static class DataSampleExtensions
{
    extension(DataSample<double> sample)
    {
        /// <summary>
        /// A NaN value: the source had no value for the time.
        /// </summary>
        public bool IsMissing => double.IsNaN(sample.Value);

        /// <summary>
        /// An infinite value, which no measure gives.
        /// </summary>
        public bool IsInvalid() => double.IsInfinity(sample.Value);
    }
}
