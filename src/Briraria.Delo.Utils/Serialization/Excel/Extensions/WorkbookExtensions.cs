using System.Text.RegularExpressions;
using Aspose.Cells;
using Briraria.Delo.Utils.Serialization.Excel.Exceptions;

namespace Briraria.Delo.Utils.Serialization.Excel.Extensions;

/// <summary>
/// Методы расширения для Workbook
/// </summary>
internal static class WorkbookExtensions
{
    /// <summary>
    /// Excel's limit on sheet name length.
    /// </summary>
    private const int MaxWorksheetNameLength = 31;

    /// <summary>
    /// One or more characters, none of them \ / * ? [ ] : or '.
    /// </summary>
    private const string Pattern = @"^[^\\\/\*\?\[\]\:\']+$";

    /// <summary>
    /// Создает страницу с заданным именем.
    /// В файле есть как минимум 1 страница с индексом 0, является пустой(нет данных ни в одной ячейке) значит
    /// эта страница будет переименована и с ним можно будет работать как с новым добавленным листом
    /// Если уже существует лист с данным именем, вернется существующий лист
    /// Если имя заданое в переменной name является Null,Empty или содержит спецсимволы которые excel не поддерживает
    /// то будет брошено исключение InvalidWorksheetNameException
    /// </summary>
    /// <param name="workbook">Excel-документ в котором необходимо создать лист, или вернуть если такой лист уже создан</param>
    /// <param name="name">Имя листа. Имя не может содержать спецсимволов: \,/,*,?,[,],:,',пустой строчкой</param>
    public static Worksheet CreateWorksheet(this Workbook workbook, string name)
    {
        // The null check must come first, because Regex.IsMatch throws on null input.
        if (string.IsNullOrEmpty(name) || !Regex.IsMatch(name, Pattern) || name.Length > MaxWorksheetNameLength)
            throw new InvalidWorksheetNameException();

        var sheet = workbook.Worksheets[0];
        // A blank first sheet is renamed and reused, so a new workbook's default sheet becomes the
        // requested one rather than sitting beside it.
        if (sheet.IsEmpty())
        {
            sheet.Name = name;
            return sheet;
        }

        // The indexer gives null for an unknown name, and then a new sheet is added.
        sheet = workbook.Worksheets[name];
        return sheet ?? workbook.Worksheets.Add(name);
    }

    /// <summary>
    /// Возвращает лист документа заданного по имени. Если документ не содержит лист с указанным 
    /// именем или name равна null то будет возвращен первый лит документа
    /// </summary>
    /// <param name="workbook">Excel-документ в котором необходимо найти лист</param>
    /// <param name="name">имя листа. Если не задано то первый лист документа</param>
    /// <exception cref="InvalidWorksheetNameException">Имя листа содержит спец-символы</exception>
    public static Worksheet GetWorksheet(this Workbook workbook, string? name = null)
    {
        // A null or empty name skips validation and selects the first sheet.
        if (!string.IsNullOrEmpty(name) && (!Regex.IsMatch(name, Pattern) || name.Length > MaxWorksheetNameLength))
            throw new InvalidWorksheetNameException();

        // An unknown name gives null here. ReadEntities turns that into
        // WorksheetNotFoundException.
        return !string.IsNullOrEmpty(name) ? workbook.Worksheets[name] : workbook.Worksheets[0];
    }
}
