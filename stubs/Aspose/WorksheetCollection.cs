// Stands in for Aspose.Cells (a paid library, not to be used): the worksheets of a workbook.
namespace Aspose.Cells;

/// <summary>
/// A new workbook holds one worksheet; no other can be added.
/// </summary>
public class WorksheetCollection
{
    private readonly Worksheet[] worksheets = [new()];

    public Worksheet this[int index] => worksheets[index];
}
