namespace Briraria.Delo.Utils.Serialization.Csv
{
	/// <summary>
	/// Доступные варианты разделителя полей csv-файлов.
	/// </summary>
	public enum FieldSeparator : byte
	{
		/// <summary>
		/// Запятая.
		/// </summary>
		Comma = (byte)',',

		/// <summary>
		/// Точка с запятой.
		/// </summary>
		Semicolon = (byte)';',

		/// <summary>
		/// Символ табуляции.
		/// </summary>
		Tab = (byte)'\t',

		/// <summary>
		/// Символ вертикального прямого слэша.
		/// </summary>
		Pipe = (byte)'|'
	}
}
