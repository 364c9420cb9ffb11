/*
 * Classifies field text into FieldType by marker prefix and answers structural questions about
 * report elements. These cover whether a field opens or closes a repeated region, what template
 * name it carries, and whether one element lies inside another in the XML. Delete detaches an
 * element's nodes from the document.
 */
using Briraria.Delo.Utils.Composer.Helpers;
using System.Linq;
using System.Xml.Linq;

namespace Briraria.Delo.Utils.Composer.Elements
{
    public static class ElementHelper
    {   
        /// <summary>
        /// Order matters here: "[templates]" begins with "[t" and "[row" begins with "[r", so the
        /// longer markers are tested first. Text that matches nothing is Other.
        /// </summary>
        public static FieldType Element(string src)
        {
            if (src.StartsWith(Constants.Field.ExpStart))
            {
                return FieldType.Field;
            }
            if (src.StartsWith(Constants.Style.StyleBlockStart))
            {
                return FieldType.StyleBlock;
            }
            if (src.StartsWith(Constants.Style.StyleRuleStart))
            {
                return FieldType.StyleRule;
            }
            if (src.StartsWith(Constants.Range.TemplateBlockStart))
            {
                return FieldType.TemplateBlock;
            }
            if (src.StartsWith(Constants.Range.TemplateStart))
            {
                return FieldType.Template;
            }
            if (src.StartsWith(Constants.Range.RowStart))
            {
                return FieldType.Row;
            }
            if (src.StartsWith(Constants.Range.RangeStart))
            {
                return FieldType.Range;
            }

            return FieldType.Other;
        }

        public static bool IsChildOf(IReportElement element, IReportElementContainer container)
        {
            // Both templates must be non-empty, because First throws otherwise. If the container's
            // first node is not an XElement, the cast yields null and the result is false.
            var element_child = element.Template.First();
            var container_parent = container.Template.First() as XElement;
            return element_child.Ancestors().Contains(container_parent);
        }

        /// <summary>
        /// Проверка элемента: над нем будут производиться какие либо операции
        /// </summary>
        /// <param name="field">тело элемента</param>
        public static bool IsRepeater(this IReportElement field)
        {
            // True for any bracketed marker except the two block terminators; "[styles]" and "[sr
            // ...]" markers also pass.
            return field.Content.StartsWith(Constants.Range.BlockStart)
                && !field.Content.StartsWith(Constants.Range.TemplateBlockEnd)
                && !field.Content.StartsWith(Constants.Style.StyleBlockEnd);
        }

        public static bool IsClosedRepeater(this IReportElement field)
        {
            // "[r items]" is closed because it carries its own "]". "[r items" is not closed, and
            // its end marker is searched for among later nodes. The bare block openers never count
            // as closed.
            return field.Content != Constants.Range.TemplateBlockStart
                && field.Content != Constants.Style.StyleBlockStart
                && field.Content.Contains(Constants.Range.BlockEnd);
        }

        public static string GetTemplateName(this IReportElement field)
        {
            if (new[] 
            { 
                FieldType.StyleRule, 
                FieldType.Template 
            }.Contains(field.Element))
            {
                // Returns everything after the first space, so "[t head]" gives "head]"; with no
                // space the result is an empty string.
                return field.Content.FindBetween(" ", string.Empty, false).FirstOrDefault() ?? string.Empty;
            }
            if (field.Element == FieldType.Range && field.IsClosedRepeater())
            {
                // Takes the text from the last "{" up to, but not including, the final character.
                // For "[r x{t}]" (length 8), sep is 4 and len is 3, giving "{t}".
                var sep = field.Content.LastIndexOf(Constants.Field.ExpStart);
                var len = field.Content.Length - 1 - sep;
                return field.Content.Substring(sep, len);
            }

            return string.Empty;
        }

        public static void Delete(this IReportElement element)
        {
            // Each node is removed from its parent; XNode.Remove throws for a node that has no
            // parent. Afterwards Template is null, so a Field's getter hands out a fresh empty
            // list.
            element.Template
                .Foreach(template_item => template_item.Remove());
            element.Template = null;
        }
    }
}
