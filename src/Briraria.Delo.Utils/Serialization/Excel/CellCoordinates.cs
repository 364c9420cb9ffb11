/*
 * Holds a zero-based worksheet position, with X as the row index and Y as the column index. It
 * rejects negative values at construction and deconstructs into (x, y).
 */
using Briraria.Delo.Utils.Serialization.Excel.Exceptions;

namespace Briraria.Delo.Utils.Serialization.Excel;

public struct CellCoordinates
{
    public CellCoordinates(int x = 0, int y = 0)
    {
        if (x < 0) throw new IndexOfCellOutOfWorksheet("Индекс ячейки excel не может быть отрицательным", nameof(x));

        if (y < 0) throw new IndexOfCellOutOfWorksheet("Индекс ячейки excel не может быть отрицательным", nameof(y));

        X = x;
        Y = y;
    }

    public int X { get; set; }
    public int Y { get; set; }


    public void Deconstruct(out int x, out int y)
    {
        x = X;
        y = Y;
    }

    /// <summary>
    /// Pre-increments, so the returned value is the new row index rather than the old one.
    /// </summary>
    public int ToNextRow() => ++X;
    public int ToNextColumn() => ++Y;
}
