/*
 * Writes objects to worksheets as table rows, using a type description that supplies the sheet
 * title, column order, headers and ignored properties. WriteEntities puts a header row at the
 * given coordinates and then one row per entity beneath it, while WriteEntity writes a single row
 * without headers. Before saving, each worksheet gets a named range with the sheet's name covering
 * its used area, and then the workbook is written in the chosen format, Xlsx by default.
 */
using Aspose.Cells;
using Briraria.Delo.Utils.Serialization.Excel.Extensions;
using Briraria.Delo.Utils.Serialization.Excel.Exceptions;
using Briraria.Delo.Utils.Serialization.Excel.Writers.Extensions;
using Briraria.Delo.Utils.Serialization.Types;

namespace Briraria.Delo.Utils.Serialization.Excel.Writers;

/// <summary>
/// Запись в excel файл
/// </summary>
public class ExcelEntityWriter : ExcelHandler, IExcelEntityWriter
{
    /// <summary>
    /// Internal and virtual, so a derived type in this assembly can supply a different resolver.
    /// </summary>
    internal virtual TypeDescriptionResolver TypeResolver { get; } = TypeDescriptionResolver.Default;

    public ExcelEntityWriter()
    {
    }

    public ExcelEntityWriter(Workbook workbook) : base(workbook)
    {
    }

    public ExcelEntityWriter(Stream stream, LoadOptions loadOptions = null) : base(stream, loadOptions)
    {
    }

    public ExcelEntityWriter(string filePath, LoadOptions loadOptions = null) : base(filePath, loadOptions)
    {
    }

    /// <summary>
    /// Builds a new writer with an empty workbook on every access, so each caller owns and must
    /// dispose its own instance.
    /// </summary>
    public static IExcelEntityWriter Default => new ExcelEntityWriter();

    public Worksheet CreateWorksheet<TForEntity>(string worksheetName = null)
    {
        // With no name given, the sheet is named after the entity type's Excel sheet title.
        worksheetName ??= TypeResolver.GetTypeDescription(typeof(TForEntity)).ExcelSheetTitle;

        return Workbook.CreateWorksheet(worksheetName);
    }

    public void SaveWorkbook(Stream stream, SaveFormat saveFormat = SaveFormat.Xlsx)
    {
        SetNamedRanges();

        // Rewinds the output stream so the workbook is written from position 0.
        stream.SetStreamToStartPosition();

        Workbook.Save(stream, saveFormat);
    }

    public void SaveWorkbook(string filePath, SaveFormat saveFormat = SaveFormat.Xlsx)
    {
        SetNamedRanges();

        Workbook.Save(filePath, saveFormat);
    }

    /// <summary>
    /// Default coordinates are (0, 0), the top-left cell; with no worksheet passed, a new sheet is
    /// created for the type.
    /// </summary>
    public void WriteEntities<TEntity>(IEnumerable<TEntity> entities, Worksheet worksheet = null, CellCoordinates cellCoordinates = default)
    {
        worksheet ??= CreateWorksheet<TEntity>();
        var typeDescription = TypeResolver.GetTypeDescription(typeof(TEntity));

        CheckSerializationCapability(typeDescription);

        (int x, int y) = cellCoordinates;

        WriteHeaders<TEntity>(worksheet, cellCoordinates);

        // Data starts on the row after the headers. For example, coordinates (2, 1) put the
        // headers in row 2 from column 1, the first entity in row 3 and the next one in row 4.
        x++;

        foreach (var entity in entities)
        {
            worksheet.WriteRow(entity, x++, y, typeDescription);
        }
    }

    public void WriteEntity<TEntity>(
        TEntity entity,
        Worksheet worksheet = null,
        CellCoordinates cellCoordinates = default)
    {
        // Unlike WriteEntities, this writes no header row and does not check whether the type can
        // be serialized.
        worksheet ??= CreateWorksheet<TEntity>();

        var typeDescription = TypeResolver.GetTypeDescription(typeof(TEntity));

        (int x, int y) = cellCoordinates;

        worksheet.WriteRow(entity, x, y, typeDescription);
    }

    public void WriteHeaders<TEntity>(CellCoordinates cellCoordinates = default)
    {
        var typeDescription = TypeResolver.GetTypeDescription(typeof(TEntity));

        CheckSerializationCapability(typeDescription);

        // Always creates a new sheet titled from the type description, and that sheet is not
        // returned to the caller.
        var worksheet = Workbook.CreateWorksheet(typeDescription.ExcelSheetTitle);

        // Headers follow the same rule as WriteRow, using non-ignored properties sorted by
        // ColumnOrder, so each header sits above its values.
        var headers = typeDescription.Properties
            .Where(x => !x.Value.IsIgnore)
            .OrderBy(x => x.Value.ColumnOrder)
            .Select(x => x.Value.ColumnHeader)
            .ToArray();

        worksheet.WriteHeaders(headers, cellCoordinates);
    }

    public void WriteHeaders<TEntity>(Worksheet worksheet, CellCoordinates cellCoordinates = default)
    {
        var typeDescription = TypeResolver.GetTypeDescription(typeof(TEntity));

        CheckSerializationCapability(typeDescription);

        var headers = typeDescription.Properties
            .Where(x => !x.Value.IsIgnore)
            .OrderBy(x => x.Value.ColumnOrder)
            .Select(x => x.Value.ColumnHeader)
            .ToArray();

        worksheet.WriteHeaders(headers, cellCoordinates);
    }

    private static void CheckSerializationCapability(TypeDescription description)
    {
        // Thrown before any cell is written, which leaves the worksheet untouched.
        if (!description.CanBeSerialized)
        {
            throw new EntityCannotBeSerializedException("Сущность для сериализации не может быть примитивным типом. Сущность должна быть табличного формата и содержать примитивные публичные поля свойства");
        }
    }

    private void SetNamedRanges()
    {
        foreach (var worksheet in Workbook.Worksheets)
        {
            CreateNamedRange(worksheet, worksheet.Name);
        }
    }

    private void CreateNamedRange(Worksheet worksheet, string rangeName)
    {
        // These are zero-based indexes of the last row and column holding data, which is why one
        // is added to get counts. For example, data up to row 9 and column 3 gives a 10 by 4
        // range.
        int rows = worksheet.Cells.MaxDataRow;
        int columns = worksheet.Cells.MaxDataColumn;

        if (rows == -1 || columns == -1)
        {
            return;
        }

        // The range always starts at A1, so it also covers any empty rows and columns before data
        // written at an offset.
        worksheet.Cells.CreateRange(0, 0, rows + 1, columns + 1).Name = rangeName;
    }
}
