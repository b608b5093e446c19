// Stands in for Aspose.Cells (a paid library, not to be used): a worksheet of a workbook.
namespace Aspose.Cells;

public class Worksheet
{
    public Cells Cells { get; } = new();
}
