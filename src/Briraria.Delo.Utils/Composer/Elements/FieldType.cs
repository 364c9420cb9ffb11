/*
 * Lists the kinds of report element, as held in IReportElement.Element.
 */
namespace Briraria.Delo.Utils.Composer.Elements
{
	public enum FieldType
	{
		Field,
		Range,
		Row,
		Template,
		TemplateBlock,
		StyleRule,
		StyleBlock,
		Other
	}
}
