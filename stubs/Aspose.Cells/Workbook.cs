// Замена Aspose.Cells (платная библиотека, в реестрах не раздается): только члены, которые вызывает
// Briraria.Delo.Utils; работу выполняет ClosedXML. Индексы строк и колонок начинаются с 0.
using ClosedXML.Excel;

namespace Aspose.Cells
{
    /// <summary>
    /// Excel-документ
    /// </summary>
    public class Workbook : IDisposable
    {
        private readonly XLWorkbook _workbook;

        /// <summary>
        /// Новый документ с одним пустым листом
        /// </summary>
        public Workbook() : this(new XLWorkbook())
        {
            _workbook.AddWorksheet("Sheet1");
        }

        public Workbook(Stream stream, LoadOptions loadOptions) : this(new XLWorkbook(stream))
        {
        }

        public Workbook(string filePath, LoadOptions loadOptions) : this(new XLWorkbook(filePath))
        {
        }

        private Workbook(XLWorkbook workbook)
        {
            _workbook = workbook;
            Worksheets = new WorksheetCollection(workbook);
        }

        public WorksheetCollection Worksheets { get; }

        public void Save(Stream stream, SaveFormat saveFormat)
        {
            _workbook.SaveAs(stream);
        }

        public void Save(string filePath, SaveFormat saveFormat)
        {
            _workbook.SaveAs(filePath);
        }

        public void Dispose()
        {
            _workbook.Dispose();
        }
    }

    /// <summary>
    /// Параметры загрузки документа
    /// </summary>
    public class LoadOptions
    {
    }

    /// <summary>
    /// Формат сохранения документа
    /// </summary>
    public enum SaveFormat
    {
        Xlsx
    }

    /// <summary>
    /// Лицензия Aspose.Cells: замена не принимает ни одной лицензии
    /// </summary>
    public class License
    {
        public void SetLicense(string licenseName)
        {
            throw new InvalidOperationException("Лицензия не принята: " + licenseName);
        }
    }
}
