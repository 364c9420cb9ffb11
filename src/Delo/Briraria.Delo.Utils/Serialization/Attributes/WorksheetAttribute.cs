namespace Briraria.Delo.Utils.Serialization.Attributes
{
    /// <summary>
    /// Класс, представляющий лист в Excel-документе
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class WorksheetAttribute : Attribute
    {
        /// <summary>
        /// Создает экземпляр класса <see cref="WorksheetAttribute"/>
        /// </summary>
        /// <param name="name">Имя листа в Excel-документе</param>
        public WorksheetAttribute(string name)
        {
            // Name is stored as given, with no check for null or empty.
            Name = name;
        }

        /// <summary>
        /// Имя листа в Excel-документе
        /// </summary>
        public string Name { get; }
    }
}
