/*
 * Describes one report element: its data member, text content, depth, kind of element and the XML
 * nodes of its template.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Briraria.Delo.Utils.Composer.Elements
{
	public interface IReportElement
	{
		string DataMember { get; set; }
		string Content { get; set; }
		int Depth { get; set; }
		FieldType Element { get; set; }
		List<XNode> Template { get; set; }
	}
}
