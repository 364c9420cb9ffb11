namespace Briraria.Delo.Utils.Serialization
{
	/// <summary>
	/// Статус чтения из источника данных.
	/// </summary>
	public enum ReadStatus
	{
		/// <summary>
		/// В процессе чтения возникли критические ошибки.
		/// Используется для прерывания чтения данных.
		/// </summary>
		Error = 1,

		/// <summary>
		/// Чтение данных успешно выполнено.
		/// </summary>
		Success = 0
	}
}
