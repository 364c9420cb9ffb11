namespace Briraria.Delo.Utils.Serialization.Attributes
{
    /// <summary>
    /// Свойство класса, представляющее колонку в csv-данных
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ColumnAttribute : Attribute
    {
        /// <summary>
        /// Создает экземпляр класса <see cref="ColumnAttribute"/>
        /// </summary>
        /// <param name="header">Заголовок колонки</param>
        public ColumnAttribute(string header)
        {
            // Order stays 0 with this constructor, so every column declared this way has the same
            // order.
            Header = header;
        }

        /// <summary>
        /// Создает экземпляр класса <see cref="ColumnAttribute"/>
        /// </summary>
        /// <param name="header">Заголовок колонки</param>
        /// <param name="order">Порядок колонки</param>
        public ColumnAttribute(string header, int order)
        {
            Header = header;
            // Order is stored as given. Negative values and duplicates are not rejected.
            Order = order;
        }

        /// <summary>
        /// Заголовок колонки
        /// </summary>
        public string Header { get; }

        /// <summary>
        /// Порядок колонки
        /// </summary>
        public int Order { get; }
    }
}
