namespace Briraria.Delo.Utils.Serialization.Excel.Exceptions;

/// <summary>
/// не существует рабочего листа заданного по имени
/// </summary>
public sealed class WorksheetNotFoundException : ExcelException
{
    public WorksheetNotFoundException(string worksheetName, string message) : base(message)
    {
        // The title that was looked up, as given by the type description.
        WorksheetName = worksheetName;
    }

    public string WorksheetName { get; }
}
