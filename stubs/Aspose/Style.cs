// Stands in for Aspose.Cells (a paid library, not to be used): the style of a cell.
namespace Aspose.Cells;

public class Style
{
    /// <summary>
    /// An Excel number format, e.g. "M/d/yyyy h:mm:ss AM/PM"; null for the default one.
    /// </summary>
    public string? Custom { get; set; }
}
