// Замена Aspose.Cells (платная библиотека, в реестрах не раздается): только члены, которые вызывает
// Briraria.Delo.Utils; работу выполняет ClosedXML. Индексы строк и колонок начинаются с 0.
using System.Collections;
using System.Data;
using ClosedXML.Excel;

namespace Aspose.Cells
{
    /// <summary>
    /// Листы документа
    /// </summary>
    public class WorksheetCollection : IEnumerable<Worksheet>
    {
        private readonly XLWorkbook _workbook;

        internal WorksheetCollection(XLWorkbook workbook)
        {
            _workbook = workbook;
        }

        public Worksheet this[int index] => new Worksheet(_workbook.Worksheet(index + 1));

        /// <summary>
        /// Лист по имени или null, если такого листа нет
        /// </summary>
        public Worksheet this[string name] => _workbook.TryGetWorksheet(name, out var sheet) ? new Worksheet(sheet) : null;

        public Worksheet Add(string name) => new Worksheet(_workbook.AddWorksheet(name));

        public IEnumerator<Worksheet> GetEnumerator() => _workbook.Worksheets.Select(x => new Worksheet(x)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Лист документа
    /// </summary>
    public class Worksheet
    {
        private readonly IXLWorksheet _sheet;

        internal Worksheet(IXLWorksheet sheet)
        {
            _sheet = sheet;
            Cells = new Cells(sheet);
        }

        public string Name
        {
            get => _sheet.Name;
            set => _sheet.Name = value;
        }

        public Cells Cells { get; }
    }

    /// <summary>
    /// Ячейки листа
    /// </summary>
    public class Cells
    {
        private readonly IXLWorksheet _sheet;

        internal Cells(IXLWorksheet sheet)
        {
            _sheet = sheet;
        }

        /// <summary>
        /// Индекс последней строки с данными, -1 для пустого листа
        /// </summary>
        public int MaxDataRow => (_sheet.LastRowUsed()?.RowNumber() ?? 0) - 1;

        /// <summary>
        /// Индекс последней колонки с данными, -1 для пустого листа
        /// </summary>
        public int MaxDataColumn => (_sheet.LastColumnUsed()?.ColumnNumber() ?? 0) - 1;

        public Cell this[int row, int column] => new Cell(_sheet.Cell(row + 1, column + 1));

        /// <summary>
        /// Выгружает область листа в таблицу строк; при exportColumnName первая строка области дает имена колонок
        /// </summary>
        public DataTable ExportDataTableAsString(int firstRow, int firstColumn, int totalRows, int totalColumns, bool exportColumnName)
        {
            var table = new DataTable();
            for (var column = 0; column < totalColumns; column++)
            {
                var name = exportColumnName ? _sheet.Cell(firstRow + 1, firstColumn + column + 1).GetString() : null;
                table.Columns.Add(name, typeof(string));
            }

            for (var row = exportColumnName ? 1 : 0; row < totalRows; row++)
            {
                var dataRow = table.NewRow();
                for (var column = 0; column < totalColumns; column++)
                {
                    var cell = _sheet.Cell(firstRow + row + 1, firstColumn + column + 1);
                    if (!cell.IsEmpty())
                        dataRow[column] = cell.GetFormattedString();
                }
                table.Rows.Add(dataRow);
            }

            return table;
        }

        public Range CreateRange(int firstRow, int firstColumn, int totalRows, int totalColumns)
        {
            return new Range(_sheet.Range(firstRow + 1, firstColumn + 1, firstRow + totalRows, firstColumn + totalColumns));
        }
    }

    /// <summary>
    /// Ячейка листа
    /// </summary>
    public class Cell
    {
        private readonly IXLCell _cell;

        internal Cell(IXLCell cell)
        {
            _cell = cell;
        }

        /// <summary>
        /// Значение ячейки: null для пустой, иначе текст, число, логическое значение или дата
        /// </summary>
        public object Value
        {
            get
            {
                var value = _cell.Value;
                return value.Type switch
                {
                    XLDataType.Blank => null,
                    XLDataType.Text => value.GetText(),
                    XLDataType.Number => value.GetNumber(),
                    XLDataType.Boolean => value.GetBoolean(),
                    XLDataType.DateTime => value.GetDateTime(),
                    _ => value.ToString()
                };
            }
        }

        public void PutValue(string value)
        {
            _cell.Value = value is null ? Blank.Value : value;
        }
    }

    /// <summary>
    /// Область ячеек листа
    /// </summary>
    public class Range
    {
        private readonly IXLRange _range;

        internal Range(IXLRange range)
        {
            _range = range;
        }

        /// <summary>
        /// Имя области: установка определяет именованную область документа
        /// </summary>
        public string Name
        {
            set => _range.AddToNamed(value);
        }
    }
}
