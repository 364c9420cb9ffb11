/*
 * Provides helpers that put values into worksheet cells addressed by zero-based row x and column
 * y. WriteRow reads an entity's non-ignored properties through reflection in ColumnOrder and
 * places their values in consecutive columns starting at y. WriteHeaders lays header strings
 * across one row in the same way.
 */
using Aspose.Cells;
using Briraria.Delo.Utils.Serialization.Types;

namespace Briraria.Delo.Utils.Serialization.Excel.Writers.Extensions;

/// <summary>
/// Расширения, которые отвечают за запись данных в excel
/// </summary>
internal static class WorksheetExtensions
{
    /// <summary>
    /// Записать примитивное свойство в ячейку
    /// </summary>
    /// <param name="value">значение свойства</param>
    /// <param name="x">строка</param>
    /// <param name="y">колонка</param>
    public static void WritePrimitiveToCell(this Worksheet worksheet, object value, int x, int y)
    {
        // Every value is stored through ToString, so numbers and dates are written as text rather
        // than as typed cell values.
        worksheet.Cells[x, y].PutValue(value?.ToString());
    }

    public static void WriteRow<TEntity>(this Worksheet worksheet, TEntity entity, int x, int y, TypeDescription typeDescription)
    {
        // The column counter advances only for written properties, so ignored ones leave no gaps.
        int c = y;

        foreach (var propInfo in typeDescription.Properties.OrderBy(p => p.Value.ColumnOrder))
        {
            if (propInfo.Value.IsIgnore)
            {
                continue;
            }

            var value = propInfo.Value.PropertyInfo.GetValue(entity);

            worksheet.WritePrimitiveToCell(value, x, c);

            c++;
        }
    }

    public static void WriteHeaders(this Worksheet worksheet, string[] headers, CellCoordinates cellCoordinates)
    {
        (int x, int y) = cellCoordinates;

        for (var i = 0; i < headers.Length; i++)
        {
            // Header i goes in column y + i; for example, y = 2 puts the first header in column 2.
            worksheet.WritePrimitiveToCell(headers[i], x, i + y);
        }
    }
}
