namespace Briraria.Delo.Utils.Serialization.Excel.Exceptions;

/// <summary>
/// Рабочий лист excel таблицы не содержит данных
/// </summary>
public sealed class WorksheetContainsNoDataException : ExcelException
{
    /// <summary>
    /// Raised when the sheet's MaxDataColumn is -1.
    /// </summary>
    public WorksheetContainsNoDataException(string message) : base(message)
    {
    }
}
