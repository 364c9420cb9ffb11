/*
 * CSV writing settings, defaulting to LF line endings, semicolon field separators and UTF-8
 * encoding.
 */
using System.Text;

namespace Briraria.Delo.Utils.Serialization.Csv;

public class CsvOptions
{
    public LineSeparator LineSeparator { get; set; } = LineSeparator.LF;

    public FieldSeparator FieldSeparator { get; set; }  = FieldSeparator.Semicolon;

    public Encoding Encoding { get; set; } = Encoding.UTF8;
}
