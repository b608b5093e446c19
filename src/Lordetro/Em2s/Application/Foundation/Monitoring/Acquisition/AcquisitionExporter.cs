/*
 * Builds a spreadsheet of acquisition rows with Aspose.Cells and saves it to the caller's stream
 * as XLSX or CSV. The constructor sets up a column table that pairs each header's resource key
 * with a function picking the cell value from a row. The export writes the localized headers on
 * the first row, then one row per acquisition, and gives date cells a pattern from the culture. It
 * returns a file name built from a resource template.
 */
using System.Globalization;
using Aspose.Cells;
using FendaVia.Em2s;
using Lordetro.Em2s.Application.Monitoring.Acquisition;

namespace Lordetro.Em2s.Application.Foundation.Monitoring.Acquisition;

/// <summary>
/// Writes acquisition rows as a sheet with a header row, in the current UI culture, times in the
/// site's time zone.
/// </summary>
internal class AcquisitionExporter
{
    private readonly ITimeService timeService;
    /// <summary>
    /// Each entry holds a resource key for the header and the function that picks the value from a
    /// row; the order of the entries is the order of the columns.
    /// </summary>
    private readonly (string Header, Func<AcquisitionModel, object?> Value)[] columns;

    public AcquisitionExporter(ITimeService timeService)
    {
        this.timeService = timeService;
        // The last sample time is converted to the site's local time here, and the enum columns go
        // through their localized display names, so they land in the sheet as text.
        columns =
        [
            ("ExportHeaderEntityName", row => row.EntityName),
            ("ExportHeaderEntityType", row => row.EntityTypeDisplayName),
            ("ExportHeaderTimeSeriesName", row => row.TimeSeriesFullName),
            ("ExportHeaderQuantity", row => row.Quantity),
            ("ExportHeaderSource", row => row.Source),
            ("ExportHeaderAcquisitionStatus", row => row.AcquisitionStatusDisplay),
            ("ExportHeaderLastDataSampleTime", row => row.LastDataSampleTime is { } time ? timeService.ConvertTimeToLocal(time) : null),
            ("ExportHeaderAcquisitionDelayStatus", row => LocalizableEnumMemberDisplayNameAttribute.GetDisplayName(row.AcquisitionDelayStatus)),
            ("ExportHeaderEquipmentBatteryLevel", row => row.EquipmentBatteryLevel),
            ("ExportHeaderEquipmentFailureStatus", row => LocalizableEnumMemberDisplayNameAttribute.GetDisplayName(row.EquipmentFailureStatus)),
            ("ExportHeaderEquipmentFailure", row => row.EquipmentFailure),
        ];
    }

    /// <summary>
    /// Returns the file name: the export time as a Unix timestamp and the format's extension.
    /// </summary>
    public Task<string> ExportAcquisitionsAsync(Stream stream, IReadOnlyCollection<AcquisitionModel> acquisitions, AcquisitionExportFormat format, CancellationToken cancellationToken)
    {
        ValidationHelper.IsNotNull(stream, nameof(stream));
        ValidationHelper.IsNotNull(acquisitions, nameof(acquisitions));

        var saveFormat = format switch
        {
            AcquisitionExportFormat.Xlsx => SaveFormat.Xlsx,
            AcquisitionExportFormat.Csv => SaveFormat.Csv,
            _ => throw new ArgumentOutOfRangeException(nameof(format), format, null),
        };
        var culture = CultureInfo.CurrentUICulture;
        var resources = AcquisitionResources.ResourceManager;
        // Excel number formats use AM/PM where .NET uses tt; for example, M/d/yyyy h:mm:ss tt
        // becomes M/d/yyyy h:mm:ss AM/PM.
        var dateFormat = culture.DateTimeFormat.ShortDatePattern + ' ' + culture.DateTimeFormat.LongTimePattern.Replace("tt", "AM/PM");
        var workbook = new Workbook();
        var cells = workbook.Worksheets[0].Cells;

        for (var column = 0; column < columns.Length; column++)
        {
            cells[0, column].Value = resources.GetString(columns[column].Header, culture);
        }

        // Data starts on row 1, because row 0 holds the headers.
        var row = 1;
        foreach (var acquisition in acquisitions)
        {
            // Cancellation is checked once per row and throws before Save, so a cancelled export
            // writes nothing to the stream.
            cancellationToken.ThrowIfCancellationRequested();

            for (var column = 0; column < columns.Length; column++)
            {
                var cell = cells[row, column];
                cell.Value = columns[column].Value(acquisition);

                // Only cells whose value is a DateTime get the date format.
                if (cell.Value is DateTime)
                {
                    var style = cell.GetStyle();
                    style.Custom = dateFormat;
                    cell.SetStyle(style);
                }
            }

            row++;
        }

        workbook.Save(stream, saveFormat);

        // The current UTC time is wrapped with a zero offset to get Unix seconds; for example,
        // 1970-01-01 00:01:00 UTC gives 60.
        var timestamp = new DateTimeOffset(timeService.GetCurrentUtcTimeInSeconds(), TimeSpan.Zero).ToUnixTimeSeconds();

        // The template takes the timestamp as {0} and the lowercased format name, xlsx or csv, as
        // {1}; the work is synchronous, so an already completed task is returned.
        return Task.FromResult(string.Format(CultureInfo.InvariantCulture, resources.GetString("ExportFileNameTemplate", culture)!, timestamp, saveFormat.ToString().ToLowerInvariant()));
    }
}
