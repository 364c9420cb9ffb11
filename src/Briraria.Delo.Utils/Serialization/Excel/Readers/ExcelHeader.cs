/*
 * Pairs a header's text with its column index. Equality and hashing use only the text, so the same
 * name in two columns compares equal; this is how the Contains check in ReadHeaders detects
 * duplicate columns.
 */
namespace Briraria.Delo.Utils.Serialization.Excel.Readers;

/// <summary>
/// Заголовок excel файла
/// </summary>
internal readonly struct ExcelHeader : IEquatable<ExcelHeader>
{
    public ExcelHeader(string header, int columnIndex)
    {
        Header = header;
        ColumnIndex = columnIndex;
    }

    public string Header { get; }
    public int ColumnIndex { get; }

    public static bool operator ==(ExcelHeader left, ExcelHeader right) => left.Equals(right);

    public static bool operator !=(ExcelHeader left, ExcelHeader right) => !left.Equals(right);

    public override bool Equals(object obj)
    {
        if (obj is ExcelHeader instance)
            return Equals(instance);
        
        return false;
    }

    /// <summary>
    /// The comparison is ordinal and case-sensitive: "Name" and "NAME" are distinct.
    /// </summary>
    public bool Equals(ExcelHeader other) => Header == other.Header;

    public override int GetHashCode() => Header.GetHashCode();
}
