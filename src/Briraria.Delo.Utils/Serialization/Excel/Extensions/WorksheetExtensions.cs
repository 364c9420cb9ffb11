using Aspose.Cells;
using Briraria.Delo.Utils.Serialization.Excel.Exceptions;
using Briraria.Delo.Utils.Serialization.Excel.Readers;
using Briraria.Delo.Utils.Serialization.Excel.Readers.Extensions;
using Briraria.Delo.Utils.Serialization.Types;

namespace Briraria.Delo.Utils.Serialization.Excel.Extensions;

/// <summary>
/// Методы расширения для Worksheet
/// </summary>
internal static class WorksheetExtensions
{
    /// <summary>
    /// Проверяет что лист excel файла не содержит значений. Метод работает быстро, т.к. не использует
    /// перебор. Иногда бывает, что предыдущий excel лист удалили и добавился новый, тогда лист может
    /// существовать но содержать в себе даже нулевой строки/столбца
    /// </summary>
    /// <param name="worksheet">excel лист</param>
    /// <returns>Если содержит в себе пустую строку или столбец()то возвращает true, иначе false</returns>
    public static bool IsEmpty(this Worksheet worksheet)
    {
        // Для некоторых листов бывает, что свойство MaxDataRow содержит в себе 0, но при этом мы можем
        // считать данные по индексам (0,0), для таких случаев детекция меньше чем -1 является не верной и необходимо сравнивать с -1 
        if (worksheet.Cells.MaxDataColumn == -1)
            return true;

        // Only the column extent is checked. A sheet with data in column 0 counts as non-empty
        // even when MaxDataRow is 0.
        return false;
    }

    /// <summary>
    /// Возвращает диапазон индексов таблицы в excel документе
    /// </summary>
    /// <param name="worksheet">Лист excel таблицы</param>
    /// <param name="typeDescription">Описание свойств типа для которого необходимо найти данные в excel таблице</param>
    /// <param name="cellCoordinates">Координаты в листе, по которым расположены заголовки таблицы</param>
    public static Dictionary<int, PropertyDescription> GetPropertiesByColumnIndex(this Worksheet worksheet, TypeDescription typeDescription, CellCoordinates cellCoordinates = default)
    {
        // Headers are read from row X starting at column Y. Duplicate header text throws here.
        var headers = worksheet.ReadHeaders(cellCoordinates).ToArray();
        // With no headers the map is empty and the required-column checks are skipped entirely.
        if (!headers.Any())
            return new Dictionary<int, PropertyDescription>();
        
        var publicProperties = typeDescription.Properties;
        
        var result = new Dictionary<int, PropertyDescription>();
        foreach (var property in publicProperties.Keys)
        {
            if (publicProperties[property].IsIgnore) 
                continue;

            // The header text must equal the property key exactly, case included.
            var headersWithProperty = headers.Where(x => x.Header == property);

            if (publicProperties[property].IsRequired && !headersWithProperty.Any())
                throw new WorksheetNotContainRequiredColumnException($"Рабочий лист {worksheet.Name} не содержит обязательную колонку {publicProperties[property].ColumnHeader}", publicProperties[property].ColumnHeader);
            
            if(headersWithProperty.Any())
            {
                // ReadHeaders rejects repeated header text, so there is at most one match.
                var header = headersWithProperty.First();
                // Column indices stay unique because both header texts and property keys are
                // unique.
                result.Add(header.ColumnIndex, publicProperties[property]);
            }
        }
        
        return result;
    }
}
