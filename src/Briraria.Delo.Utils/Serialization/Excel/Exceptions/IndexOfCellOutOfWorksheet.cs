/*
 * Reports a negative cell index, naming the failing index and, with the second constructor, its
 * worksheet.
 */
namespace Briraria.Delo.Utils.Serialization.Excel.Exceptions;

/// <summary>
/// Указанный индекс ячейки за пределами таблицы
/// </summary>
public sealed class IndexOfCellOutOfWorksheet : ExcelException
{
    /// <summary>
    /// Stays empty with the first constructor; the second constructor may set it to null.
    /// </summary>
    public string? WorksheetName { get; } = string.Empty;
    public IndexOfCellOutOfWorksheet(string message, string indexName) : base(message)
    {
        IndexName = indexName;
    }
    
    public IndexOfCellOutOfWorksheet(string message, string indexName, string? worksheetName) : base(message)
    {
        WorksheetName = worksheetName;
        IndexName = indexName;
    }

    public string? IndexName { get; }
}
