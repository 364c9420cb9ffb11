using System.IO.Compression;

namespace Briraria.Delo.Utils
{
    /// <summary>
    /// Упаковка и распаковка zip-архивов
    /// </summary>
    public static class ZipHelper
    {
        /// <summary>
        /// Распаковывает архив в каталог
        /// </summary>
        /// <param name="outDir">Каталог для распаковки</param>
        /// <param name="zipPath">Путь к архиву</param>
        public static void UncompressZip(string outDir, string zipPath)
        {
            ZipFile.ExtractToDirectory(zipPath, outDir, true);
        }

        /// <summary>
        /// Упаковывает содержимое каталога в архив, заменяя существующий
        /// </summary>
        /// <param name="dir">Упаковываемый каталог</param>
        /// <param name="zipPath">Путь к архиву</param>
        public static void CompressDir(string dir, string zipPath)
        {
            File.Delete(zipPath);
            ZipFile.CreateFromDirectory(dir, zipPath);
        }
    }
}
