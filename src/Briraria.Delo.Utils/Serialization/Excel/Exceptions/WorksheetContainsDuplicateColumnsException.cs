namespace Briraria.Delo.Utils.Serialization.Excel.Exceptions;

/// <summary>
/// В рабочем листе обнаружены дублирующиеся колонки
/// </summary>
public sealed class WorksheetContainsDuplicateColumnsException : ExcelException
{
    private const string ErrorMessage = "Рабочий лист не должен содержать дублирующиеся колонки";
    /// <summary>
    /// ReadHeaders passes a message with the duplicated header appended.
    /// </summary>
    public WorksheetContainsDuplicateColumnsException(string message = ErrorMessage) : base(message)
    {
    }
}
