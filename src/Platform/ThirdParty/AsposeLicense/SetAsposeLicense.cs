using Aspose.Cells;

namespace Briraria.Platform.ThirdParty.AsposeLicense
{
    /// <summary>
    /// Установка лицензии компонентов Aspose
    /// </summary>
    public static class SetAsposeLicense
    {
        /// <summary>
        /// Имя файла лицензии Aspose.Cells рядом с библиотекой
        /// </summary>
        private const string CellsLicenseFileName = "Aspose.Cells.lic";

        /// <summary>
        /// Передает Aspose.Cells файл лицензии, если он есть; иначе Aspose.Cells остается без лицензии
        /// </summary>
        public static void CellsLicense()
        {
            var licensePath = Path.Combine(AppContext.BaseDirectory, CellsLicenseFileName);
            if (File.Exists(licensePath))
            {
                new License().SetLicense(licensePath);
            }
        }
    }
}
