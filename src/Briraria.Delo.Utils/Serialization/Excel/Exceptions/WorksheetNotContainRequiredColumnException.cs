namespace Briraria.Delo.Utils.Serialization.Excel.Exceptions;

/// <summary>
/// В файле excel отсутствует обязательная колонка
/// </summary>
public sealed class WorksheetNotContainRequiredColumnException : ExcelException
{
    public WorksheetNotContainRequiredColumnException(string message, string columnHeader) : base(message)
    {
        // When raised by ExcelEntityReader, this holds the upper-cased ColumnHeader.
        ColumnHeader = columnHeader;
    }

    public string ColumnHeader { get; }
}
