using System.Reflection;
using Briraria.Delo.Utils.Serialization.Attributes;

namespace Briraria.Delo.Utils.Serialization.Types;

/// <summary>
/// Описание типа сущности для табличной сериализации
/// </summary>
public class TypeDescription
{
    /// <summary>
    /// Создает описание типа по его публичным свойствам
    /// </summary>
    /// <param name="type">Тип сущности</param>
    public TypeDescription(Type type)
    {
        var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(x => x.GetIndexParameters().Length == 0)
            .ToList();

        Properties = properties
            .Select(x => new PropertyDescription(x))
            .ToDictionary(x => x.ColumnHeader);
        CanBeSerialized = !type.IsPrimitive && type != typeof(string) && properties.Any();
        ExcelSheetTitle = type.GetCustomAttribute<WorksheetAttribute>()?.Name ?? type.Name;
    }

    /// <summary>
    /// Свойства по заголовкам колонок в порядке объявления
    /// </summary>
    public Dictionary<string, PropertyDescription> Properties { get; }

    /// <summary>
    /// Может ли тип быть записан в табличном виде
    /// </summary>
    public bool CanBeSerialized { get; }

    /// <summary>
    /// Имя листа в Excel-документе
    /// </summary>
    public string ExcelSheetTitle { get; }
}
