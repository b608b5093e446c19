namespace FendaVia.Em2s.IO;

public static class PathHelper
{
    /// <summary>
    /// Inserts the time before the extension: "Graph.dgml" gives "Graph_20240131T101500.dgml".
    /// </summary>
    public static string GetTimestampFileName(string fileName, DateTime utcTime)
    {
        return $"{Path.GetFileNameWithoutExtension(fileName)}_{utcTime:yyyyMMdd'T'HHmmssfff}{Path.GetExtension(fileName)}";
    }
}
