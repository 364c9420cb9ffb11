namespace Briraria.Delo.Utils.Serialization
{
	/// <summary>
	/// Ошибка чтения строки из источника данных.
	/// </summary>
	public class ReadError
	{
		/// <summary>
		/// Создает ошибку чтения по сообщению о причине.
		/// </summary>
		/// <param name="message">Сообщение об ошибке.</param>
		public ReadError(string message)
		{
			Message = message;
		}

		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public string Message { get; }
	}
}
