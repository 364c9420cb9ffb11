/*
 * Writes entities of one type as CSV to a file path or a stream, or writes only the header row to
 * a stream.
 */
using System.Collections.Generic;
using System.IO;

namespace Briraria.Delo.Utils.Serialization.Csv.Writers
{
	public interface ICsvEntityWriter
	{
		void WriteEntities<TEntity>(IEnumerable<TEntity> entities, string filePath);
		void WriteEntities<TEntity>(IEnumerable<TEntity> entities, Stream streamForWrite);
		void WriteHeaders<TEntity>(Stream streamForWrite);
	}
}
