/*
 * Reads a worksheet table into typed entities and returns one result row per data row. The sheet
 * defaults to the one titled by the entity's type metadata; it must exist and hold data, and the
 * header coordinates must not be negative. The block from the header cell to the last used row and
 * column is exported as strings. Header names are matched to properties case-insensitively, and
 * required columns are enforced. Each data row is converted on its own, so a failing row becomes
 * an error entry instead of stopping the read.
 */
using System.Data;
using Aspose.Cells;
using Briraria.Delo.Utils.Serialization.Excel.Exceptions;
using Briraria.Delo.Utils.Serialization.Excel.Extensions;
using Briraria.Delo.Utils.Serialization.Excel.Readers.Extensions;
using Briraria.Delo.Utils.Serialization.Types;

namespace Briraria.Delo.Utils.Serialization.Excel.Readers;

/// <summary>
/// Читает excel файл
/// </summary>
public class ExcelEntityReader : ExcelHandler, IExcelEntityReader
{
    /// <summary>
    /// Internal and settable, so code in the assembly can swap the type metadata source; it
    /// defaults to the shared resolver.
    /// </summary>
    internal virtual TypeDescriptionResolver TypeResolver { get; set; } = TypeDescriptionResolver.Default;

    #region Constructors

    public ExcelEntityReader()
    {
    }

    public ExcelEntityReader(Workbook workbook) : base(workbook)
    {
    }

    /// <summary>
    /// Имя excel файла
    /// </summary>
    /// <param name="stream">Данные excel файла</param>
    /// <param name="loadOptions">Дополнительные параметры накладываемые на excel файл (например язык excel файла, или пароль) </param>
    public ExcelEntityReader(Stream stream, LoadOptions loadOptions = null) : base(stream, loadOptions)
    {
    }
    
    /// <summary>
    /// Имя excel файла
    /// </summary>
    /// <param name="filePath">Путь к excel файлу</param>
    /// <param name="loadOptions">Дополнительные параметры накладываемые на excel файл (например язык excel файла, или пароль) </param>
    public ExcelEntityReader(string filePath, LoadOptions loadOptions = null) : base(filePath, loadOptions)
    {
    }

    #endregion

    /// <summary>
    /// Неявно определяет по типу TEntity имя листа, в котором хранится TEntity
    /// </summary>
    /// <typeparam name="TForEntity">Читаемый тип</typeparam>
    public Worksheet GetWorksheet<TForEntity>()
    {
        var typeDescription = TypeResolver.GetTypeDescription(typeof(TForEntity));

        // An empty or null title selects the first sheet; otherwise the lookup result is returned
        // as is, and ReadEntities treats null as not found.
        return Workbook.GetWorksheet(typeDescription.ExcelSheetTitle);
    }

    /// <summary>
    /// Читает содержимое листа excel файла в список сущностей
    /// </summary>
    /// <param name="worksheet">Рабочий лист в котором мы хотим найти данные для чтения</param>
    /// <param name="cellCoordinates">Координаты расположения заголовков таблицы</param>
    /// <typeparam name="TEntity">Тип сущности для которой требуется произвести чтения</typeparam>
    /// <returns>Список сущностей</returns>
    public IEnumerable<Row<TEntity>> ReadEntities<TEntity>(Worksheet worksheet = null, CellCoordinates cellCoordinates = default)
        where TEntity : new()
    {
        worksheet ??= GetWorksheet<TEntity>();

        var typeDescription = TypeResolver.GetTypeDescription(typeof(TEntity));

        // Must run before CheckCellCoordinates, which reads worksheet.Name and would fail on a
        // null sheet.
        CheckWorksheet(worksheet, typeDescription.ExcelSheetTitle);

        CheckCellCoordinates(worksheet, cellCoordinates);

        // X is the zero-based header row and Y the first column; the counts reach the last used
        // row and column. Example: a header at (2,1) with MaxDataRow 10 and MaxDataColumn 5 gives
        // 9 rows and 5 columns, and the first exported row becomes the column names.
        var dataTable = worksheet.Cells.ExportDataTableAsString(cellCoordinates.X, cellCoordinates.Y, worksheet.Cells.MaxDataRow + 1 - cellCoordinates.X, worksheet.Cells.MaxDataColumn + 1 - cellCoordinates.Y, true);

        var header = new Dictionary<string, int>();
        for (var index = 0; index < dataTable.Columns.Count; index++)
        {
            // Upper-casing makes the matching case-insensitive; two names that upper-case to the
            // same text make Add throw ArgumentException.
            var columnName = dataTable.Columns[index].ColumnName.ToUpper();
            header.Add(columnName, index);
        }

        foreach (var propertyDescription in typeDescription.Properties.Where(x => !x.Value.IsIgnore))
        {
            // Required columns are checked by ColumnHeader, while values are later matched by
            // property key.
            var excelHeader = propertyDescription.Value.ColumnHeader.ToUpper();
            if (propertyDescription.Value.IsRequired && !header.ContainsKey(excelHeader))
                throw new WorksheetNotContainRequiredColumnException($"Рабочий лист {typeDescription.ExcelSheetTitle} не содержит обязательную колонку {excelHeader}", excelHeader);
        }

        return ConvertDataTableToList<TEntity>(dataTable, typeDescription, header, cellCoordinates.X);
    }

    private static void CheckCellCoordinates(Worksheet worksheet, CellCoordinates cellCoordinates)
    {
        if (cellCoordinates.X < 0)
            throw new IndexOfCellOutOfWorksheet("Индекс ячейки excel не может быть отрицательным", nameof(cellCoordinates.X), worksheet.Name);

        if(cellCoordinates.Y < 0)
            throw new IndexOfCellOutOfWorksheet("Индекс ячейки excel не может быть отрицательным", nameof(cellCoordinates.Y), worksheet.Name);
    }

    private static void CheckWorksheet(Worksheet worksheet, string worksheetName)
    {
        if (worksheet == null)
            throw new WorksheetNotFoundException(worksheetName, $"Не удалось найти лист: {worksheetName}");

        if (worksheet.IsEmpty())
            throw new WorksheetContainsNoDataException($"Лист {worksheetName} не содержит данных");
    }

    private static List<Row<TEntity>> ConvertDataTableToList<TEntity>(DataTable dataTable, TypeDescription typeDescription, IReadOnlyDictionary<string, int> columns, int headerRow)
        where TEntity : new()
    {
        var result = new List<Row<TEntity>>();

        var publicProperties = typeDescription.Properties.Where(x => !x.Value.IsIgnore);

        foreach (DataRow dataTableRow in dataTable.Rows)
        {
            // Each row has its own try: a failure while setting any property marks only that row
            // as Error, and the loop continues.
            try
            {
                var instance = new TEntity();
                
                foreach (var property in publicProperties)
                {

                    // A property whose upper-cased key has no column keeps the value its
                    // constructor gave it.
                    if(!columns.TryGetValue(property.Key.ToUpper(), out var columnIndex)) 
                        continue;
                    
                    var value = property.Value;
                    value.SetValue(dataTableRow[columnIndex], instance);
                }
                
                // RowIndex is the row's position plus the header row plus 2. With the header at
                // row 0, the first data row reports 2, which is its one-based sheet row.
                result.Add(new Row<TEntity>
                {
                    Entity = instance,
                    ReadStatus = ReadStatus.Success,
                    RowIndex = dataTable.Rows.IndexOf(dataTableRow) + headerRow + 2
                });
            }
            catch (Exception exception)
            {
                result.Add(new Row<TEntity>{Error = new ReadError(exception.Message), ReadStatus = ReadStatus.Error, RowIndex = dataTable.Rows.IndexOf(dataTableRow) + headerRow + 2});
            }
        }

        return result;
    }
}
