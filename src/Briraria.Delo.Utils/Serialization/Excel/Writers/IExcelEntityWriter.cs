/*
 * Builds an Aspose.Cells workbook from typed entities. A worksheet is created for an entity type,
 * then headers and entities are written at given cell coordinates. After that the workbook is
 * saved to a stream or a file path, as Xlsx unless another format is given. The writer is
 * IDisposable, so it should be disposed once saving is done.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Aspose.Cells;

namespace Briraria.Delo.Utils.Serialization.Excel.Writers
{
	public interface IExcelEntityWriter : IDisposable
	{
		Worksheet CreateWorksheet<TForEntity>(string worksheetName = null);
		void SaveWorkbook(Stream stream, SaveFormat saveFormat = SaveFormat.Xlsx);
		void SaveWorkbook(string filePath, SaveFormat saveFormat = SaveFormat.Xlsx);
		void WriteEntities<TEntity>(IEnumerable<TEntity> entities, Worksheet worksheet = null, CellCoordinates cellCoordinates = default);
		void WriteEntity<TEntity>(TEntity entity, Worksheet worksheet = null, CellCoordinates cellCoordinates = default);
		void WriteHeaders<TEntity>(CellCoordinates cellCoordinates = default);
		void WriteHeaders<TEntity>(Worksheet worksheet, CellCoordinates cellCoordinates = default);
	}
}
