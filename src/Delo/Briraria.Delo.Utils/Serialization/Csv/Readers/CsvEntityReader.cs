/*
 * Reads CSV data into typed entities. The whole input is decoded with the configured encoding and
 * split into lines and fields. The first record supplies the headers, and each later record fills
 * a new TEntity through the property descriptions from TypeResolver. A missing required column
 * throws before any row is read. A failure inside one row is caught and recorded as an error row,
 * so one bad line does not stop the rest. Every record after the header comes back in a finished
 * list with its position.
 */
using System.Text;
using Briraria.Delo.Utils.Serialization.Excel.Exceptions;
using Briraria.Delo.Utils.Serialization.Types;

namespace Briraria.Delo.Utils.Serialization.Csv.Readers
{
    /// <summary>
    /// Считыватель сущностей из csv-данных
    /// </summary>
    public class CsvEntityReader : ICsvEntityReader
    {
        /// <summary>
        /// Разрешатель типов
        /// </summary>
        internal virtual TypeDescriptionResolver TypeResolver { get; set; } = TypeDescriptionResolver.Default;

        private readonly CsvOptions _options;

        /// <summary>
        /// Создает экземпляр класса <c>CsvEntityReader</c>
        /// </summary>
        /// <param name="options">Настройки csv-парсера</param>
        public CsvEntityReader(CsvOptions? options = null)
        {
            // Null options fall back to default settings, so _options is never null.
            _options = options ?? new CsvOptions();
        }

        /// <inheritdoc />
        public IEnumerable<Row<TEntity>> ReadEntities<TEntity>(string filePath) where TEntity : new()
        {
            // The file stream can be disposed on return because the overload below reads it fully
            // and returns a materialised list, not a lazy sequence.
            using var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            return ReadEntities<TEntity>(fileStream);
        }

        /// <inheritdoc />
        public IEnumerable<Row<TEntity>> ReadEntities<TEntity>(Stream stream) where TEntity : new()
        {
            var typeDescription = TypeResolver.GetTypeDescription(typeof(TEntity));
            var rows = new List<Row<TEntity>>();
            var csvData = string.Empty;

            // Disposing the StreamReader also closes the caller's stream.
            using (var reader = new StreamReader(stream, _options.Encoding))
            {
                csvData = reader.ReadToEnd();
            }

            if (string.IsNullOrEmpty(csvData))
            {
                return rows;
            }

            var fieldSeparator = CsvSeparator.GetFieldSeparator(_options.FieldSeparator);
            var lineSeparator = CsvSeparator.GetLineSeparator(_options.LineSeparator);

            var records = ParseCsv(csvData, fieldSeparator, lineSeparator);

            // Файл может существовать, но при этом не содержать строк заголовков и записей
            if (!records.Any())
            {
                return rows;
            }

            // This maps header names to column positions. CheckRequiredColumns throws out of this
            // method, uncaught, when a required header is absent.
            var columnToIndex = GetColumnToIndex<TEntity>(records);
            CheckRequiredColumns<TEntity>(typeDescription, columnToIndex);

            // Т.к. у нас нет ограничений на забирание только первого заголовка как это реализовывают другие библиотеки,
            // то мы должны взять первые строки всех заголовков, которое будут располагаться в первой записи 
            var headerIndex = 1;

            var propertyDescriptions = typeDescription.Properties.Where(x => !x.Value.IsIgnore);
            // RowIndex treats the header as record 0, so the first data row gets 1.
            var rowIndex = headerIndex;

            foreach (var row in records.Skip(headerIndex))
            {
                try
                {
                    var entity = new TEntity();

                    foreach (var property in propertyDescriptions)
                    {
                        // Properties whose key has no matching header are skipped and keep their
                        // default values.
                        if (!columnToIndex.TryGetValue(property.Key, out var columnIndex))
                        {
                            continue;
                        }

                        var propertyDescription = property.Value;
                        // If a record is shorter than the header, row[columnIndex] throws, and
                        // that row is stored as an error.
                        propertyDescription.SetValue(row[columnIndex], entity, true);
                    }

                    rows.Add(new Row<TEntity>
                    {
                        Entity = entity,
                        ReadStatus = ReadStatus.Success,
                        RowIndex = rowIndex
                    });
                }
                catch (Exception ex)
                {
                    // Any exception from construction or SetValue turns the row into an error that
                    // carries only the message, with no entity.
                    rows.Add(new Row<TEntity>
                    {
                        ReadStatus = ReadStatus.Error,
                        Error = new ReadError(ex.Message),
                        RowIndex = rowIndex
                    });
                }
                finally
                {
                    rowIndex++;
                }
            }

            return rows;
        }

        private static void CheckRequiredColumns<TEntity>(TypeDescription typeDescription, Dictionary<string, int> columns) where TEntity : new()
        {
            var requiredProperties = typeDescription.Properties
                .Where(x => !x.Value.IsIgnore);

            foreach (var requiredProperty in requiredProperties)
            {
                var columnHeader = requiredProperty.Value.ColumnHeader;
                // Only non-ignored properties that are marked required are checked, matched by
                // their ColumnHeader. The first missing one throws.
                if (!requiredProperty.Value.IsRequired || columns.ContainsKey(columnHeader))
                {
                    continue;
                }

                throw new WorksheetNotContainRequiredColumnException($"Файл {typeDescription.ExcelSheetTitle} не содержит обязательную колонку {columnHeader}", columnHeader);
            }
        }

        private static Dictionary<string, int> GetColumnToIndex<TEntity>(IEnumerable<string[]> rows) where TEntity : new()
        {
            var columnToIndex = new Dictionary<string, int>();

            var firstRow = rows.First();

            for (var i = 0; i < firstRow.Length; i++)
            {
                var columnName = firstRow[i];
                // TryAdd keeps the first position of a repeated header, so for the headers a;b;a
                // the key a maps to 0.
                columnToIndex.TryAdd(columnName, i);
            }

            return columnToIndex;
        }

        private IEnumerable<string[]> ParseCsv(string csvData, char fieldSeparator, string lineSeparator)
        {
            var records = new List<string[]>();
            // RemoveEmptyEntries drops blank lines. The split on the line separator happens before
            // any quote handling.
            var lines = csvData.Split(new[] { lineSeparator }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var line in lines)
            {
                var fields = new List<string>();
                var sb = new StringBuilder();
                var inQuotes = false;
                var previous = '\0';

                foreach (var ch in line)
                {
                    if (ch == '"')
                    {
                        // удвоенная кавычка внутри значения в кавычках дает саму кавычку
                        if (!inQuotes && previous == '"')
                        {
                            sb.Append(ch);
                        }

                        // Quote characters toggle the quoted state and are not kept. Tracing
                        // "a""b": the second quote closes the value, the third quote sees a quote
                        // just before it and appends one, and the result is a"b.
                        inQuotes = !inQuotes;
                    }
                    else if (ch == fieldSeparator && !inQuotes)
                    {
                        fields.Add(sb.ToString());
                        sb.Clear();
                    }
                    else
                    {
                        sb.Append(ch);
                    }

                    previous = ch;
                }

                // The last field has no trailing separator, so it is added after the loop. A line
                // holding only a separator yields two empty fields.
                fields.Add(sb.ToString());

                records.Add(fields.ToArray());
            }

            return records;
        }
    }
}
