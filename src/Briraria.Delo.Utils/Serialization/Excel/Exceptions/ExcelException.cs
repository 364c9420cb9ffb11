/*
 * Base exception for the Excel serialization errors, carrying only a message.
 */
namespace Briraria.Delo.Utils.Serialization.Excel.Exceptions;

public class ExcelException : Exception
{
    public ExcelException(string message) : base(message)
    {
    }
}
