/*
 * Holds XName values for the main WordprocessingML namespace of Word documents, so that code can
 * match elements and attributes without repeating the namespace. Each name joins the namespace
 * with a local name, such as sdt for a content control and tag with val for that control's tag.
 */
using System.Xml.Linq;

namespace Briraria.Delo.Utils.Composer
{
	public static class MS
	{
		public static class W
		{
			/// <summary>
			/// These static fields are built from ns once, when the type is first initialized, so
			/// assigning a new ns later does not change the names below it.
			/// </summary>
			public static XNamespace ns = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
			public static XName body = ns + "body";
			public static XName sdt = ns + "sdt";
			public static XName sdtPr = ns + "sdtPr";
			public static XName tag = ns + "tag";
			public static XName val = ns + "val";
			public static XName sdtContent = ns + "sdtContent";
			public static XName tbl = ns + "tbl";
			public static XName tr = ns + "tr";
			public static XName tc = ns + "tc";
			public static XName p = ns + "p";
			public static XName r = ns + "r";
			public static XName t = ns + "t";
			public static XName rPr = ns + "rPr";
			public static XName lang = ns + "lang";
			public static XName highlight = ns + "highlight";
			public static XName pPr = ns + "pPr";
			public static XName color = ns + "color";
			public static XName sz = ns + "sz";
			public static XName szCs = ns + "szCs";
			/// <summary>
			/// A Word field is stored either as fldChar runs with instrText between them, or as one
			/// fldSimple element whose instr attribute holds the code.
			/// </summary>
			public static XName fldChar = ns + "fldChar";
			public static XName fldSimple = ns + "fldSimple";
			public static XName fldCharType = ns + "fldCharType";
			public static XName instrText = ns + "instrText";
			public static XName instr = ns + "instr";
			public static XName bookmarkStart = ns + "bookmarkStart";
			public static XName bookmarkEnd = ns + "bookmarkEnd";
			public static XName style = ns + "style";
			public static XName styleId = ns + "styleId";
			public static XName name = ns + "name";
			public static XName pStyle = ns + "pStyle";
			public static XName rStyle = ns + "rStyle";
		}
	}
}
