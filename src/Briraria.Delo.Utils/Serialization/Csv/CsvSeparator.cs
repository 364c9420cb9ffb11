/*
 * Turns separator enums into output text: a field separator is its enum value cast to char, and an
 * unrecognized line separator yields an empty string.
 */
namespace Briraria.Delo.Utils.Serialization.Csv;

public static class CsvSeparator
{
    public static char GetFieldSeparator(FieldSeparator separator)
    {
        return (char)separator;
    }

    public static string GetLineSeparator(LineSeparator separator)
    {
        return separator switch
        {
            LineSeparator.LF => "\n",
            LineSeparator.CR => "\r",
            LineSeparator.CRLF => "\r\n",
            _ => string.Empty,
        };
    }
}
