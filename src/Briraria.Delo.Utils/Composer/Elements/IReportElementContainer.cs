/*
 * Extends a report element with two more XML node lists, Head and End.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Briraria.Delo.Utils.Composer.Elements
{
	public interface IReportElementContainer : IReportElement
	{
		List<XNode> Head { get; set; }
		List<XNode> End { get; set; }
	}
}
