using System.Reflection;
using Briraria.Delo.Utils.Serialization.Attributes;
using Briraria.Delo.Utils.Serialization.Excel.Exceptions;

namespace Briraria.Delo.Utils.Serialization.Types;

/// <summary>
/// Описание свойства сущности, представляющего колонку
/// </summary>
public class PropertyDescription
{
    /// <summary>
    /// Создает описание свойства по его атрибутам
    /// </summary>
    /// <param name="propertyInfo">Свойство сущности</param>
    public PropertyDescription(PropertyInfo propertyInfo)
    {
        var column = propertyInfo.GetCustomAttribute<ColumnAttribute>();

        PropertyInfo = propertyInfo;
        ColumnHeader = column?.Header ?? propertyInfo.Name;
        ColumnOrder = column?.Order ?? 0;
        IsIgnore = propertyInfo.GetCustomAttribute<IgnoreAttribute>()?.IsIgnore ?? false;
        IsRequired = propertyInfo.GetCustomAttribute<RequiredAttribute>()?.IsRequired ?? false;
    }

    /// <summary>
    /// Свойство сущности
    /// </summary>
    public PropertyInfo PropertyInfo { get; }

    /// <summary>
    /// Заголовок колонки
    /// </summary>
    public string ColumnHeader { get; }

    /// <summary>
    /// Порядок колонки
    /// </summary>
    public int ColumnOrder { get; }

    /// <summary>
    /// Игнорируется ли свойство при сериализации
    /// </summary>
    public bool IsIgnore { get; }

    /// <summary>
    /// Является ли колонка обязательной
    /// </summary>
    public bool IsRequired { get; }

    /// <summary>
    /// Приводит значение колонки к типу свойства и устанавливает его сущности
    /// </summary>
    /// <param name="value">Значение колонки</param>
    /// <param name="entity">Сущность</param>
    public void SetValue(object value, object entity)
    {
        SetValue(value, entity, false);
    }

    /// <summary>
    /// Приводит значение колонки к типу свойства и устанавливает его сущности
    /// </summary>
    /// <param name="value">Значение колонки</param>
    /// <param name="entity">Сущность</param>
    /// <param name="skipEmpty">Пустой текст оставляет свойство без значения</param>
    /// <exception cref="FailedToCastColumnValueToSpecifiedTypeException">Значение не приводится к типу свойства</exception>
    public void SetValue(object value, object entity, bool skipEmpty)
    {
        if (skipEmpty && value is string { Length: 0 })
            return;

        try
        {
            PropertyInfo.SetValue(entity, ConvertValue(value, PropertyInfo.PropertyType));
        }
        catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException or ArgumentException)
        {
            throw new FailedToCastColumnValueToSpecifiedTypeException($"Значение '{value}' колонки {ColumnHeader} не приводится к типу {PropertyInfo.PropertyType.Name}");
        }
    }

    private static object ConvertValue(object value, Type type)
    {
        if (value == null || value == DBNull.Value)
            return null;

        var targetType = Nullable.GetUnderlyingType(type) ?? type;
        if (targetType.IsInstanceOfType(value))
            return value;

        if (targetType.IsEnum)
            return Enum.Parse(targetType, value.ToString()!, true);

        if (targetType == typeof(Guid))
            return Guid.Parse(value.ToString()!);

        return Convert.ChangeType(value, targetType);
    }
}
