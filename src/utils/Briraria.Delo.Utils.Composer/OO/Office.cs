/*
 * XName values for the OpenDocument office namespace, used to reach a document's body and its
 * text.
 */
using System.Xml.Linq;

namespace Briraria.Delo.Utils.Composer
{
	public static partial class OO
	{
		public static class Office
		{
			public static XNamespace ns = "urn:oasis:names:tc:opendocument:xmlns:office:1.0";
			public static XName body = ns + "body";
			public static XName text = ns + "text";
		}
	}
}
