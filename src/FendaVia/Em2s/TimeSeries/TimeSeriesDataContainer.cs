namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// A named store of data samples; the same series can hold different samples in different
/// containers.
/// </summary>
public sealed record TimeSeriesDataContainer
{
    public TimeSeriesDataContainer(string name)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));

        Name = name;
    }

    public string Name { get; }
}
