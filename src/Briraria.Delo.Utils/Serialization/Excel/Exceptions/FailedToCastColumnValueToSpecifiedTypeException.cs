namespace Briraria.Delo.Utils.Serialization.Excel.Exceptions;

/// <summary>
/// Невозможно привести земачение к требуемому типу значения 
/// </summary>
public sealed class FailedToCastColumnValueToSpecifiedTypeException : ExcelException
{
    /// <summary>
    /// Carries only the message, with no cell position.
    /// </summary>
    public FailedToCastColumnValueToSpecifiedTypeException(string message) : base(message)
    {
    }
}
