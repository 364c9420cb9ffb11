using System.Collections.Concurrent;

namespace Briraria.Delo.Utils.Serialization.Types;

/// <summary>
/// Разрешатель описаний типов сущностей. Описание типа создается один раз
/// </summary>
public class TypeDescriptionResolver
{
    private readonly ConcurrentDictionary<Type, TypeDescription> _descriptions = new();

    /// <summary>
    /// Общий разрешатель
    /// </summary>
    public static TypeDescriptionResolver Default { get; } = new();

    /// <summary>
    /// Возвращает описание типа сущности
    /// </summary>
    /// <param name="type">Тип сущности</param>
    public virtual TypeDescription GetTypeDescription(Type type)
    {
        return _descriptions.GetOrAdd(type, t => new TypeDescription(t));
    }
}
