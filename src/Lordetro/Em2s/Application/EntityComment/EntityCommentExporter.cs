/*
 * Writes entity comments to a caller's stream as an XLSX or CSV spreadsheet and returns a
 * suggested file name. The constructor builds an ordered list of column maps. Each map pairs a
 * culture-dependent header with a value getter and an optional cell styling callback.
 * ExportComments writes the headers into row 0, then writes one row per comment in collection
 * order using the same maps, and saves the Aspose.Cells workbook. Date columns are converted to
 * local time by the injected time service and get a culture-based date-time format.
 */
using System.Globalization;
using Aspose.Cells;
using Lordetro.Em2s.Application.Foundation.EntityComment;

namespace Lordetro.Em2s.Application.EntityComment;

using FendaVia.Em2s;

internal class EntityCommentExporter
{

    private readonly ITimeService timeService;
    /// <summary>
    /// Array order is column order: index 0 is the first column in the header row and in every data
    /// row.
    /// </summary>
    private readonly ExportFieldMap<object>[] mappingFields;

    public EntityCommentExporter(ITimeService timeService)
    {
        this.timeService = timeService;
        var manager = EntityCommentResources.ResourceManager;
        mappingFields =
        [
            new ExportFieldMap<object>(culture => manager.GetString("ExportHeaderCategory", culture), comment => comment.Category),
            new ExportFieldMap<object>(culture => manager.GetString("ExportHeaderId", culture), comment => comment.Id),
            new ExportFieldMap<object>(culture => manager.GetString("ExportHeaderTitle", culture), comment => comment.Title),
            new ExportFieldMap<object>(culture => manager.GetString("ExportHeaderContent", culture), comment => comment.Content),
            new ExportFieldMap<object>(culture => manager.GetString("ExportHeaderEntityPath", culture), comment => comment.PathToEntity),
            new ExportFieldMap<object>(culture => manager.GetString("ExportHeaderEntityName", culture), comment => comment.EntityName),
            new ExportFieldMap<object>(culture => manager.GetString("ExportHeaderStartTime", culture), comment => ConvertDateToLocal(comment.StartTime),
                DateTimeCellStyleSetter),
            new ExportFieldMap<object>(culture => manager.GetString("ExportHeaderEndTime", culture), comment => ConvertDateToLocal(comment.EndTime),
                DateTimeCellStyleSetter),
            new ExportFieldMap<object>(culture => manager.GetString("ExportHeaderCreatedBy", culture), comment => comment.CreatedBy),
            new ExportFieldMap<object>(culture => manager.GetString("ExportHeaderModifiedAt", culture), comment => ConvertDateToLocal(comment.ModifiedAt),
                DateTimeCellStyleSetter),
            new ExportFieldMap<object>(culture => manager.GetString("ExportHeaderLastAuthor", culture), comment => comment.LastAuthor),
            new ExportFieldMap<object>(culture => manager.GetString("ExportHeaderCreatedDate", culture), comment => ConvertDateToLocal(comment.CreatedDate),
                DateTimeCellStyleSetter)
        ];
    }

    public Task<string> ExportComments(Stream stream,
        IReadOnlyCollection<EntityCommentModel> comments,
        EntityCommentExportFormat format,
        CancellationToken cancellationToken)
    {
        // The calling thread's UI culture chooses the header text, the date cell format and the
        // file name template.
        var culture = System.Threading.Thread.CurrentThread.CurrentUICulture;
        var workbook = new Workbook();
        var sheet = workbook.Worksheets[0];

        for (var columnIndex = 0; columnIndex < mappingFields.Length; columnIndex++)
        {
            sheet.Cells[0, columnIndex].Value = mappingFields[columnIndex].HeaderGetter.Invoke(culture);
        }

        // Data starts at row 1 because row 0 holds the headers, so 3 comments fill rows 1 to 3.
        var rowIndex = 1;
        foreach (var comment in comments)
        {
            for (var columnIndex = 0; columnIndex < mappingFields.Length; columnIndex++)
            {
                var map = mappingFields[columnIndex];
                var cell = sheet.Cells[rowIndex, columnIndex];
                cell.Value = map.ValueGetter.Invoke(comment);
                // Only the four date maps have a style setter, so the other cells keep the default
                // style.
                map.CellStyleSetter?.Invoke(cell, culture);
            }
            rowIndex++;
        }

        var saveFormat = format switch
        {
            EntityCommentExportFormat.Xlsx => SaveFormat.Xlsx,
            EntityCommentExportFormat.Csv => SaveFormat.Csv,
            _ => throw new ArgumentOutOfRangeException(nameof(format), format, null)
        };
        workbook.Save(stream, saveFormat);

        // The template receives the current UTC time, rounded to seconds, as a Unix timestamp, and
        // the lowercased save format name, "xlsx" or "csv".
        return Task.FromResult(
            string.Format(
                EntityCommentResources.ResourceManager.GetString("ExportFileNameTemplate", culture),
                DateTime.UtcNow.RoundToSeconds().ToUnixTimestamp(),
                saveFormat.ToString().ToLower())
        );
    }

    private static void DateTimeCellStyleSetter(Cell cell, CultureInfo cultureInfo)
    {
        var style = cell.GetStyle();
        // Joins the culture's short date and long time patterns and swaps "tt" for Excel's "AM/PM"
        // marker. For en-US this gives "M/d/yyyy h:mm:ss AM/PM".
        style.Custom = cultureInfo.DateTimeFormat.ShortDatePattern + ' ' + cultureInfo.DateTimeFormat.LongTimePattern.Replace("tt", "AM/PM");
        cell.SetStyle(style);
    }

    private DateTime? ConvertDateToLocal(DateTime? dateTime)
    {
        // A null date passes through as null and is not converted.
        return dateTime == null ? null : timeService.ConvertTimeToLocal(dateTime.Value);
    }

    private record ExportFieldMap<T>(
        Func<CultureInfo, string> HeaderGetter,
        Func<EntityCommentModel, T> ValueGetter,
        Action<Cell, CultureInfo>? CellStyleSetter = null);
}
