/*
 * Looks up a value by expression on a source object, with the try pattern and optional extra
 * arguments.
 */
using System.Dynamic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Briraria.Delo.Utils
{
	public interface IDataSource
	{
		bool TryGetValue(object source, string expression, out object value, params object[] args);
	}
}
