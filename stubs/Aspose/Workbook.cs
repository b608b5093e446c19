// Stands in for Aspose.Cells (a paid library, not to be used): a workbook, saved as xlsx through ClosedXML or as CSV.
using System.Globalization;
using System.Text;
using ClosedXML.Excel;

namespace Aspose.Cells;

public class Workbook
{
    public WorksheetCollection Worksheets { get; } = new();

    /// <summary>
    /// Saves the first worksheet. CSV holds the rows up to the last used one, each as wide as the
    /// widest row, values written in the current culture with their cell's number format.
    /// </summary>
    public void Save(Stream stream, SaveFormat saveFormat)
    {
        ArgumentNullException.ThrowIfNull(stream);

        var cells = Worksheets[0].Cells.Used;

        switch (saveFormat)
        {
            case SaveFormat.Xlsx:
                SaveXlsx(stream, cells);
                break;
            case SaveFormat.Csv:
                SaveCsv(stream, cells);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(saveFormat), saveFormat, null);
        }
    }

    private static void SaveXlsx(Stream stream, IReadOnlyDictionary<(int Row, int Column), Cell> cells)
    {
        using var workbook = new XLWorkbook();
        var sheet = workbook.Worksheets.Add("Sheet1");

        foreach (var ((row, column), cell) in cells)
        {
            var target = sheet.Cell(row + 1, column + 1);
            target.Value = XLCellValue.FromObject(cell.Value, CultureInfo.CurrentCulture);

            if (cell.GetStyle().Custom is { } format)
            {
                target.Style.NumberFormat.Format = format;
            }
        }

        workbook.SaveAs(stream);
    }

    private static void SaveCsv(Stream stream, IReadOnlyDictionary<(int Row, int Column), Cell> cells)
    {
        var culture = CultureInfo.CurrentCulture;
        var rows = cells.Count == 0 ? 0 : cells.Keys.Max(key => key.Row) + 1;
        var columns = cells.Count == 0 ? 0 : cells.Keys.Max(key => key.Column) + 1;
        using var writer = new StreamWriter(stream, new UTF8Encoding(false), leaveOpen: true);

        for (var row = 0; row < rows; row++)
        {
            var fields = Enumerable.Range(0, columns)
                .Select(column => cells.TryGetValue((row, column), out var cell) ? Format(cell, culture) : string.Empty)
                .Select(Quote);
            writer.Write(string.Join(',', fields));
            writer.Write("\r\n");
        }
    }

    /// <summary>
    /// The number formats the callers set are .NET patterns with "tt" written the Excel way, so
    /// they are turned back for formatting.
    /// </summary>
    private static string Format(Cell cell, CultureInfo culture)
    {
        return cell.Value is IFormattable formattable && cell.GetStyle().Custom is { } format
            ? formattable.ToString(format.Replace("AM/PM", "tt"), culture)
            : Convert.ToString(cell.Value, culture) ?? string.Empty;
    }

    private static string Quote(string field)
    {
        return field.IndexOfAny([',', '"', '\r', '\n']) < 0 ? field : '"' + field.Replace("\"", "\"\"") + '"';
    }
}
