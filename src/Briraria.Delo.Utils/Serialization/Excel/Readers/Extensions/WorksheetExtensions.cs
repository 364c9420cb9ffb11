using Aspose.Cells;
using Briraria.Delo.Utils.Serialization.Excel.Exceptions;
using Briraria.Delo.Utils.Serialization.Types;

namespace Briraria.Delo.Utils.Serialization.Excel.Readers.Extensions;

/// <summary>
/// Методы расширения для Worksheet
/// </summary>
internal static class WorksheetExtensions
{
    /// <summary>
    /// Читает значение ячейки по ее индексам. Индексы начинаются с 0
    /// </summary>
    /// <param name="worksheet">Рабочий лист excel файла</param>
    /// <param name="x">Строка в таблицы</param>
    /// <param name="y">Столбец в таблице</param>
    /// <returns>Не типизированное значение в ячейке excel. Всегда примитив</returns>
    public static object ReadPrimitiveFromCell(this Worksheet worksheet, int x, int y)
    {
        // x is the row and y the column, both zero-based. Only negative values are rejected.
        if (x < 0)
            throw new IndexOfCellOutOfWorksheet("Индекс ячейки excel не может быть отрицательным", nameof(x), worksheet.Name);
        
        if (y < 0)
            throw new IndexOfCellOutOfWorksheet("Индекс ячейки excel не может быть отрицательным", nameof(y), worksheet.Name);
        
        return worksheet.Cells[x, y].Value;
    }

    /// <summary>
    /// Читает строку excel файла и создает сущность
    /// </summary>
    /// <param name="worksheet">excel лист</param>
    /// <param name="propertyByColumnIndex">полный список публичных свойств для класса TEntity</param>
    /// <param name="rowIndex">Строка в которой необходимо произвести сканирование колонок</param>
    /// <param name="startColumnIndex">Индекс колонки в произвести чтение </param>
    /// <typeparam name="TEntity">Тип сущности</typeparam>
    public static Row<TEntity> ReadRow<TEntity>(
        this Worksheet worksheet,
        Dictionary<int, PropertyDescription> propertyByColumnIndex,
        int rowIndex = 0,
        int startColumnIndex = 0) where TEntity : new()
    {
        try
        {
            // MaxDataColumn is the last used column index, hence the inclusive bound below.
            var maxColumns = worksheet.Cells.MaxDataColumn;
            var result = new TEntity();
            
            for (var columnIndex = startColumnIndex; columnIndex <= maxColumns; columnIndex++)
            {
                // Columns without a mapped property are skipped.
                if (!propertyByColumnIndex.TryGetValue(columnIndex, out var property)) 
                    continue;
                
                var cellValue = ReadPrimitiveFromCell(worksheet, rowIndex, columnIndex);
                property.SetValue(cellValue, result);
            }

            // RowIndex here is the zero-based row passed in, unlike the 1-based sheet row from
            // ExcelEntityReader.
            return new Row<TEntity>
            {
                RowIndex = rowIndex,
                Entity = result,
                ReadStatus = ReadStatus.Success,
            };
        }
        catch (Exception exception)
        {
            // No entity, and RowIndex is left unset on failure.
            return new Row<TEntity>{Error = new ReadError(exception.Message), ReadStatus = ReadStatus.Error};
        }
    }

    public static IEnumerable<ExcelHeader> ReadHeaders(this Worksheet worksheet, CellCoordinates cellCoordinates)
    {
        // X is the header row and Y the first column scanned.
        var (columnHeaderIndex, startColumnIndex) = cellCoordinates;
        // Adding 1 makes the last-column index an exclusive bound. On an empty sheet -1 becomes 0
        // and the loop does not run.
        var maxColumns = worksheet.Cells.MaxDataColumn + 1;
        
        var result = new List<ExcelHeader>();
        
        for (var columnIndex = startColumnIndex; columnIndex < maxColumns; columnIndex++)
        {
            // Non-string cells such as numbers, dates and blanks are not treated as headers.
            if (ReadPrimitiveFromCell(worksheet, columnHeaderIndex, columnIndex) is not string header)
                continue;

            if (string.IsNullOrEmpty(header)) 
                continue;
            
            var excelHeader = new ExcelHeader(header, columnIndex);
            // Contains compares only the text, case-sensitively, so the same name in two columns
            // throws.
            if (result.Contains(excelHeader))
                throw new WorksheetContainsDuplicateColumnsException($"Рабочий лист не должен содержать дублирующиеся колонки: {header}");
            
            result.Add(excelHeader);
        }

        return result;
    }
}
