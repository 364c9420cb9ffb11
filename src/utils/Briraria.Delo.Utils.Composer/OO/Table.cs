/*
 * XName values for the OpenDocument table namespace, covering tables, rows, cells and columns.
 */
using System.Xml.Linq;

namespace Briraria.Delo.Utils.Composer
{
	public static partial class OO
	{
		public static class Table
		{
			public static XNamespace ns = "urn:oasis:names:tc:opendocument:xmlns:table:1.0";
			public static XName table = ns + "table";
			public static XName table_row = ns + "table-row";
			public static XName table_cell = ns + "table-cell";
			public static XName table_column = ns + "table-column";
			/// <summary>
			/// table:style-name is an attribute that links a table element to a named style.
			/// </summary>
			public static XName style_name = ns + "style-name";
		}
	}
}
