namespace Briraria.Delo.Utils.Serialization
{
	/// <summary>
	/// Строка, прочитанная из источника данных.
	/// </summary>
	/// <typeparam name="TEntity">Тип сущности.</typeparam>
	public class Row<TEntity>
	{
		/// <summary>
		/// Прочитанная сущность.
		/// </summary>
		public TEntity Entity { get; set; }

		/// <summary>
		/// Статус чтения строки.
		/// </summary>
		public ReadStatus ReadStatus { get; set; }

		/// <summary>
		/// Номер строки в источнике данных.
		/// </summary>
		public int RowIndex { get; set; }

		/// <summary>
		/// Ошибка чтения строки.
		/// </summary>
		public ReadError Error { get; set; }
	}
}
