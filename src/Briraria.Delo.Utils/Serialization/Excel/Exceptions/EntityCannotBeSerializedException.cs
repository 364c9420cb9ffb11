namespace Briraria.Delo.Utils.Serialization.Excel.Exceptions;

/// <summary>
/// Попытка записать пустую сущность или сущность которая не является табличной формой данных фиксированной длины
/// </summary>
public sealed class EntityCannotBeSerializedException : ExcelException
{
    /// <summary>
    /// Also thrown by the CSV writer when the type description reports it cannot be serialized.
    /// </summary>
    private const string ErrorMessage = "Сущность для сериализации не может быть примитивным типом. Сущность должна быть табличного формата и содержать примитивные публичные поля свойства";
    
    public EntityCannotBeSerializedException(string message = ErrorMessage) : base(message)
    {
    }
}
