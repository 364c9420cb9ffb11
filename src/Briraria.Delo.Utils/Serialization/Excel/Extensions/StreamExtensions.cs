namespace Briraria.Delo.Utils.Serialization.Excel.Extensions;

/// <summary>
/// Методы расширения для IO потоков
/// </summary>
internal static class StreamExtensions
{
    /// <summary>
    /// Устанавливает курсор для полезных данных в стриме на позицию 0 и возвращает полученное значение
    /// </summary>
    /// <param name="stream">Поток для установки курсора</param>
    /// <returns>Индекс на который указал курсор после установки его в начальное положени</returns>
    public static long SetStreamToStartPosition(this Stream stream)
    {
        // Throws NotSupportedException on non-seekable streams. On success it always returns 0.
        return stream.Seek(0, SeekOrigin.Begin);
    }
}
