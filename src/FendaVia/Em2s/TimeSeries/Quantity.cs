namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// The physical quantity a series measures, such as a flow or a pressure.
/// </summary>
public class Quantity
{
    public string? Name { get; set; }
}
