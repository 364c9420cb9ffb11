/*
 * XName values for the OpenDocument style namespace, used to find style elements and their table,
 * column, cell, paragraph and text properties.
 */
using System.Xml.Linq;

namespace Briraria.Delo.Utils.Composer
{
	public static partial class OO
	{
		public static class Style
		{
			public static XNamespace ns = "urn:oasis:names:tc:opendocument:xmlns:style:1.0";
			public static XName style = ns + "style";
			/// <summary>
			/// The XML local names contain hyphens, so the fields use underscores: table-properties
			/// becomes table_properties.
			/// </summary>
			public static XName table_properties = ns + "table-properties";
			public static XName table_column_properties = ns + "table-column-properties";
			public static XName table_cell_properties = ns + "table-cell-properties";
			public static XName paragraph_properties = ns + "paragraph-properties";
			public static XName text_properties = ns + "text-properties";
		}
	}
}
