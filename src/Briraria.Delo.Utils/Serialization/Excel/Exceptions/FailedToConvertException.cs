namespace Briraria.Delo.Utils.Serialization.Excel.Exceptions;

/// <summary>
/// Значение в ячейке не удалось привести к указанному типу.
/// </summary>
public sealed class FailedToConvertException : Exception
{
    /// <summary>
    /// Not an ExcelException. It carries the cell position and target type for reporting.
    /// </summary>
    public FailedToConvertException(string message, int rowIndex, int columnIndex, Type typeForConvert) :
        base(message)
    {
        RowIndex = rowIndex;
        ColumnIndex = columnIndex;
        TypeForConvert = typeForConvert;
    }

    public int RowIndex { get; private set; }

    public int ColumnIndex { get; private set; }

    public Type TypeForConvert { get; private set; }
}
