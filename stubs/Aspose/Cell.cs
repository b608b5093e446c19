// Stands in for Aspose.Cells (a paid library, not to be used): one cell of a worksheet.
namespace Aspose.Cells;

public class Cell
{
    private Style style = new();

    public object? Value { get; set; }

    /// <summary>
    /// A copy: changes apply once given back to <see cref="SetStyle"/>.
    /// </summary>
    public Style GetStyle()
    {
        return new Style { Custom = style.Custom };
    }

    public void SetStyle(Style style)
    {
        ArgumentNullException.ThrowIfNull(style);

        this.style = new Style { Custom = style.Custom };
    }
}
