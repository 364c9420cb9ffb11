namespace Briraria.Delo.Utils.Serialization.Csv
{
	/// <summary>
	/// Доступные варианты разделителя строк csv-файлов.
	/// </summary>
	public enum LineSeparator : byte
	{
		/// <summary>
		/// Символ новой строки (Line Feed).
		/// </summary>
		LF = (byte)'\n',

		/// <summary>
		/// Символ возврата каретки (Carriage Return).
		/// </summary>
		CR = (byte)'\r',

		/// <summary>
		/// Комбинация символов \r\n.
		/// </summary>
		CRLF = 0x00
	}
}
