// Stands in for Aspose.Cells (a paid library, not to be used): the cells of a worksheet.
namespace Aspose.Cells;

public class Cells
{
    private readonly Dictionary<(int Row, int Column), Cell> cells = [];

    /// <summary>
    /// The cell at the zero-based row and column, created on first use.
    /// </summary>
    public Cell this[int row, int column]
    {
        get
        {
            ArgumentOutOfRangeException.ThrowIfNegative(row);
            ArgumentOutOfRangeException.ThrowIfNegative(column);

            if (!cells.TryGetValue((row, column), out var cell))
            {
                cell = new Cell();
                cells.Add((row, column), cell);
            }

            return cell;
        }
    }

    /// <summary>
    /// The cells used, by zero-based row and column.
    /// </summary>
    internal IReadOnlyDictionary<(int Row, int Column), Cell> Used => cells;
}
