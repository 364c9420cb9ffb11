/*
 * Reads typed entity rows from an Aspose.Cells worksheet, which GetWorksheet can pick for an
 * entity type, starting at given cell coordinates; it must be disposed after use.
 */
using System;
using System.Collections.Generic;
using Aspose.Cells;

namespace Briraria.Delo.Utils.Serialization.Excel.Readers
{
	public interface IExcelEntityReader : IDisposable
	{
		Worksheet GetWorksheet<TForEntity>();
		IEnumerable<Row<TEntity>> ReadEntities<TEntity>(Worksheet worksheet = null, CellCoordinates cellCoordinates = default)
			where TEntity : new();
	}
}
