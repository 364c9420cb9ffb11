/*
 * Writes entities as CSV to a file or stream, using column metadata from a type-description
 * resolver. Each write checks that the type can be serialized, then writes a header line and one
 * line per entity, both using non-ignored properties in column order. Each step wraps the caller's
 * stream in its own StreamWriter left open, so the stream remains usable afterwards.
 */
using Briraria.Delo.Utils.Serialization.Excel.Exceptions;
using Briraria.Delo.Utils.Serialization.Types;

namespace Briraria.Delo.Utils.Serialization.Csv.Writers;

// ReSharper disable once InconsistentNaming
public class CsvEntityWriter : ICsvEntityWriter
{
    private const int BufferSize = 1024;
    private readonly CsvOptions _options;

    internal virtual TypeDescriptionResolver TypeResolver { get; } = TypeDescriptionResolver.Default;

    public CsvEntityWriter(CsvOptions? options = null)
    {
        _options = options ?? new();
    }
    
    public void WriteEntities<TEntity>(IEnumerable<TEntity> entities, string filePath)
    {
        // FileMode.Create overwrites an existing file at this path.
        using var fileStream = new FileStream(filePath, FileMode.Create);
        WriteEntities(entities, fileStream);
    }

    public void WriteEntities<TEntity>(IEnumerable<TEntity> entities, Stream streamForWrite)
    {
        var typeDescription = TypeResolver.GetTypeDescription(typeof(TEntity));

        CheckSerializationCapability(typeDescription);

        // The header's writer is disposed, which flushes it, before the row writer opens, so the
        // header bytes precede the rows.
        WriteHeaders<TEntity>(streamForWrite);

        var properties = typeDescription.Properties
            .Where(x => !x.Value.IsIgnore)
            .OrderBy(x => x.Value.ColumnOrder)
            .ToList();
        
        // With no columns, the header is just a line separator and the entities are never
        // enumerated.
        if(!properties.Any())
            return;

        var fieldSeparator = CsvSeparator.GetFieldSeparator(_options.FieldSeparator).ToString();
        var lineSeparator = CsvSeparator.GetLineSeparator(_options.LineSeparator);
        var quote = "\"";
        
        using var writer = new StreamWriter(streamForWrite, _options.Encoding, BufferSize, leaveOpen: true);

        foreach (var entity in entities)
        {
            // Each value is quoted with inner quotes doubled, so He said "hi" becomes "He said
            // ""hi"""; a null value becomes an empty quoted field.
            var line = properties.Select(x => $"{quote}{(x.Value.PropertyInfo.GetValue(entity) ?? string.Empty).ToString()!.Replace(quote, quote + quote)}{quote}");
            writer.Write(string.Join(fieldSeparator, line) + lineSeparator);
        }
    }

    public void WriteHeaders<TEntity>(Stream streamForWrite)
    {
        var typeDescription = TypeResolver.GetTypeDescription(typeof(TEntity));

        CheckSerializationCapability(typeDescription);

        var headers = typeDescription.Properties
            .Where(x => !x.Value.IsIgnore)
            .OrderBy(x => x.Value.ColumnOrder)
            .Select(x => x.Key);

        var fieldSeparator = CsvSeparator.GetFieldSeparator(_options.FieldSeparator).ToString();
        var lineSeparator = CsvSeparator.GetLineSeparator(_options.LineSeparator);

        using var writer = new StreamWriter(streamForWrite, _options.Encoding, BufferSize, leaveOpen: true);
        writer.Write(string.Join(fieldSeparator, headers) + lineSeparator);
    }

    private static void CheckSerializationCapability(TypeDescription description)
    {
        if(!description.CanBeSerialized)
           throw new EntityCannotBeSerializedException();
    }
}
