/*
 * Serves as the base for classes that own an Aspose.Cells workbook. Every other constructor first
 * runs the parameterless one, which applies the Cells license and creates an empty workbook. That
 * constructor then replaces the workbook with a supplied, stream-loaded or file-loaded one.
 * Disposal follows the standard dispose pattern and releases the workbook.
 */
using Aspose.Cells;
using Briraria.Delo.Utils.Serialization.Excel.Extensions;
using Briraria.Platform.ThirdParty.AsposeLicense;

namespace Briraria.Delo.Utils.Serialization.Excel;

public abstract class ExcelHandler : IDisposable
{
    private bool _isDisposed;

    protected ExcelHandler()
    {
        SetAsposeLicense.CellsLicense();

        Workbook = new Workbook();
    }

    protected ExcelHandler(Workbook workbook) : this()
    {
        Workbook = workbook;
    }

    protected ExcelHandler(Stream stream, LoadOptions loadOptions = null) : this()
    {
        // Rewinds the stream so the workbook is read from its beginning even if the stream was
        // already read or written.
        stream.SetStreamToStartPosition();

        loadOptions ??= new LoadOptions();

        Workbook = new Workbook(stream, loadOptions);
    }

    protected ExcelHandler(string filePath, LoadOptions loadOptions = null) : this()
    {
        loadOptions ??= new LoadOptions();

        Workbook = new Workbook(filePath, loadOptions);
    }

    ~ExcelHandler()
    {
        Dispose(false);
    }

    protected virtual Workbook Workbook { get; set; }

    public void Dispose()
    {
        Dispose(true);

        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Reached from both Dispose and the finalizer; the flag turns repeated calls into no-ops.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (_isDisposed)
        {
            return;
        }

        Workbook.Dispose();

        _isDisposed = true;
    }
}
