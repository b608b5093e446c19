// Stands in for Aspose.Cells (a paid library, not to be used): the file formats a workbook is saved in.
namespace Aspose.Cells;

/// <summary>
/// Lowercased, the name is the file extension.
/// </summary>
public enum SaveFormat
{
    Xlsx,
    Csv,
}
