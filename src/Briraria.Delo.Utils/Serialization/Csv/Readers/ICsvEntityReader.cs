using System.Collections.Generic;
using System.IO;

namespace Briraria.Delo.Utils.Serialization.Csv.Readers
{
	/// <summary>
	/// Интерфейс для чтения данных из CSV-файла или потока.
	/// </summary>
	public interface ICsvEntityReader
	{
		/// <summary>
		/// Читает список сущностей из CSV-файла по указанному пути.
		/// </summary>
		/// <typeparam name="TEntity">Тип сущности.</typeparam>
		/// <param name="filePath">Путь к файлу CSV.</param>
		/// <returns>Список сущностей.</returns>
		IEnumerable<Row<TEntity>> ReadEntities<TEntity>(string filePath)
			where TEntity : new();

		/// <summary>
		/// Читает список сущностей из потока.
		/// </summary>
		/// <typeparam name="TEntity">Тип сущности.</typeparam>
		/// <param name="stream">Входящий поток.</param>
		/// <returns>Список сущностей.</returns>
		IEnumerable<Row<TEntity>> ReadEntities<TEntity>(Stream stream) where TEntity : new();
	}
}
