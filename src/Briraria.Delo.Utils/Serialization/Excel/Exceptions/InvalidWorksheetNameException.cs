namespace Briraria.Delo.Utils.Serialization.Excel.Exceptions;

/// <summary>
/// Имя листа не может содержать спецсимволов: \,/,*,?,[,],:,',пустой строчкой
/// </summary>
public sealed class InvalidWorksheetNameException : ExcelException
{
    /// <summary>
    /// Matches the checks in WorkbookExtensions: forbidden characters, empty name, more than 31
    /// characters.
    /// </summary>
    private const string ErrorMessage = @"Имя рабочего листа не может содержать спецсимволов:\\\/\*\?\[\]\:\' либо быть пустым. Допустимая длина до 31 символа";
    public InvalidWorksheetNameException(string message = ErrorMessage) : base(message)
    {
    }
}
