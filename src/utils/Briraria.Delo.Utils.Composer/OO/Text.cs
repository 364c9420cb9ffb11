/*
 * XName values for the OpenDocument text namespace, covering paragraphs, spans, input fields and
 * style references.
 */
using System.Xml.Linq;

namespace Briraria.Delo.Utils.Composer
{
	public static partial class OO
	{
		public static class Text
		{
			public static XNamespace ns = "urn:oasis:names:tc:opendocument:xmlns:text:1.0";
			public static XName p = ns + "p";
			/// <summary>
			/// user-field-input and text-input are the input-field elements that OpenDocument text
			/// uses.
			/// </summary>
			public static XName user_field_input = ns + "user-field-input";
			public static XName text_input = ns + "text-input";
			public static XName description = ns + "description";
			public static XName style_name = ns + "style-name";
			public static XName style = ns + "style";
			public static XName span = ns + "span";
		}
	}
}
