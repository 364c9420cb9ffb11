using System;

namespace Briraria.Delo.Utils.Xml
{
	/// <summary>
	/// Флаги для настройки сериализации данных.
	/// </summary>
	[Flags] public enum XmlSerializationFlags
	{
		/// <summary>
		/// Нет флагов.
		/// </summary>
		None = 0,

		/// <summary>
		/// Индентировать вывод.
		/// </summary>
		Indent = 1,

		/// <summary>
		/// Удалить строки с некорректными символами.
		/// </summary>
		RemoveUnsupportedChars = 2
	}
}
