namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Converts data samples to and from their formatted (text) form; registered per version with
/// <c>UseFormattedDataSampleConverter</c>.
/// </summary>
public interface IFormattedDataSampleConverter
{
}
