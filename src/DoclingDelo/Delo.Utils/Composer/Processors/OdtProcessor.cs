/*
 * Fills an OpenDocument text template. The template archive is unpacked to a temporary folder, its
 * content.xml is loaded, and the whole document body becomes the root range. The base processor
 * drives binding through the overridden factories. FindFields turns each text-input element into a
 * field, FindContainers expands bracketed fields into ranges bounded by their end markers, and
 * CreateReplacement supplies the text that replaces a field. After binding, paragraphs left nested
 * inside paragraphs are flattened, and Save repacks the archive and removes the temporary folder.
 */
using Briraria.Delo.Utils.Composer.Elements;
using Briraria.Delo.Utils.Composer.Helpers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Range = Briraria.Delo.Utils.Composer.Elements.Range;

namespace Briraria.Delo.Utils.Composer.Processors
{
    public class OdtProcessor : BaseXmlProcessor
    {
        protected string ContentXmlPath { get { return "content.xml"; } }

        protected ZipProcessor Zipper { get; set; }

        protected override XName ParagraphName { get { return OO.Text.p; } }
        protected override XName TableName { get { return OO.Table.table; } }
        protected override XName TableRowName { get { return OO.Table.table_row; } }

        /// <summary>
        /// Leaves Zipper unset, so Save works only on instances built from a template path.
        /// </summary>
        public OdtProcessor() { }

        public OdtProcessor(string templatePath)
        {
            Zipper = new ZipProcessor(templatePath);
            var contentPath = Path.Combine(Zipper.Decompress(), ContentXmlPath);
            Load(contentPath);
            // The root range spans the top-level nodes of the loaded document.
            Root = new Range
            {
                Template = DocContent.Root.Nodes().ToList()
            };
        }

        public override void Save(string outPath)
        {
            base.Save(outPath);
            // Packs the unpacked folder into outPath. Clean then deletes the folder, so it has to
            // come last.
            Zipper.Compress(outPath);
            Zipper.Clean();
        }

        #region Возобновления списков        

        public override void Bind(object data)
        {
            base.Bind(data);

            XElement item;
            // Each pass re-queries the document for the first text:p that is a direct child of
            // another text:p. The loop ends when none remain, since every pass replaces one such
            // outer paragraph.
            while ((item = DocContent
                .Descendants()
                .Where(n => n.Name == OO.Text.p)
                .SelectMany(n => n.Elements(OO.Text.p))
                .FirstOrDefault()) != null)
            {
                // May be null; LINQ to XML ignores null content, so a parent without a style
                // passes on none.
                var parStyle = item.Parent.Attribute(OO.Text.style_name);
                Func<XElement, XElement> makeErrItem = ch =>
                {
                    // Crap always returns false, so every child that is not a paragraph is wrapped
                    // in a new paragraph carrying the parent's style.
                    if (!Crap(ch) && ch.Name != OO.Text.p)
                    {
                        return new XElement(OO.Text.p, parStyle, ch);
                    }

                    return ch.With(_ch =>
                    {
                        var chStyle = _ch.Attribute(OO.Text.style_name);
                        if (chStyle != null)
                        {
                            // A styled inner paragraph becomes a paragraph with the parent's
                            // style, and its own style moves to a span around its content.
                            _ch = new XElement(OO.Text.p,
                                parStyle,
                                new XElement(OO.Text.span, chStyle, _ch.Nodes()));
                        }
                        else
                        {
                            _ch.Add(parStyle);
                        }

                        return _ch;
                    });
                };
                var parElement = item.Parent;
                // Loose text and other non-element siblings are first wrapped in a span, so every
                // part becomes an element. The outer paragraph is then replaced by the converted
                // parts in their original order.
                var nodes = item.NodesBeforeSelf()
                    .Concat(new[] { item })
                    .Concat(item.NodesAfterSelf())
                    .Select(n => n as XElement ?? new XElement(OO.Text.span, n))
                    .Select(makeErrItem)
                    .ToArray();
                parElement.ReplaceWith(nodes);
            }
        }

        #endregion

        #region Field Factories

        protected override Func<string, IReportElement> CreateReplacement(IReportElement el)
        {
            // Each replacement keeps the marker's Content and holds the value as a single text
            // node.
            return value => new Field
            {
                Content = el.Content,
                Template = new List<XNode>() { new XText(value) }
            };
        }

        protected override IEnumerable<IReportElement> FindFields(IReportElementContainer container)
        {
            // At depth 0 this keeps only nodes that are themselves text:text-input elements, so
            // the cast to XElement cannot fail.
            return container
                .Template
                .SelectMany(el => el
                    .Descendants()
                    .Where(Field(0))
                    .Select(n =>
                    {
                        var field = new Field();
                        field.Template.Add(n);
                        field.Content = ExtractFieldValue((XElement)n);
                        return field;
                    }))
                .ToList();
        }

        protected override IEnumerable<IReportElementContainer> FindContainers(IReportElementContainer container)
        {
            // Only bracketed fields count. Range and Template end at the next input whose text
            // contains "]". Row is passed to ExpandRow. TemplateBlock ends at "[endtemplates]".
            // Any other type throws.
            return FindFields(container)
                .Where(f => f.IsRepeater())
                .Select(f =>
                {
                    switch (f.Element)
                    {
                        case FieldType.Range:
                        case FieldType.Template:
                            return ExpandRange(f, RangeEnd);
                        case FieldType.Row:
                            return ExpandRow(f);
                        case FieldType.TemplateBlock:
                            return ExpandRange(f, TemplateBlockEnd);
                        default:
                            throw new Exception("[FindContainers] not a container: " + f.Content);
                    }
                })
                .ToList();
        }

        #endregion

        #region Field Predicates

        private IEnumerable<XNode> FindAfter(XNode start, int depth, Func<int, Func<XNode, bool>> predicate)
        {
            // depth+2 values give the depths depth+1 down to 0. For depth 1, the predicate is
            // tried at depths 2, 1 and 0 on each following sibling.
            return start
                .NodesAfterSelf()
                .Where(n => Enumerable
                    .Range(0, depth + 2)
                    .Reverse()
                    .Any(d => predicate(d)(n)));
        }

        //[r| row | template | template block
        private IReportElementContainer ExpandRange(IReportElement element, Func<int, Func<XNode, bool>> endPredicate)
        {
            // Crap rejects no node during growth.
            Grow(element, Crap);
            var start = element.Template;
            // A closed marker forms its own region. Otherwise First throws if no following sibling
            // holds the end marker.
            var end = element.IsClosedRepeater()
                ? null
                : FindAfter(element.Template.Last(), element.Depth, endPredicate).First();
            // With no end node, With returns null and the region falls back to the start nodes,
            // and End then holds a single null.
            var template = end.With(_end => FindBetween(start.Last(), end));
            return new Range
            {
                Content = element.Content,
                Head = start,
                Depth = element.Depth,
                Template = template ?? start,
                End = new List<XNode>() { end },
            };
        }

        #endregion

        #region Composition

        private bool IsInput(XNode el)
        {
            return el is XElement && ((XElement)el).Name == OO.Text.text_input;
        }

        private Func<XNode, bool> FieldStarts(string val)
        {
            // Matches text-input elements whose text begins with val; FieldHasContent matches val
            // anywhere in the text.
            return el => IsInput(el) && ((XElement)el).Value.StartsWith(val);
        }

        private Func<XNode, bool> FieldHasContent(string val)
        {
            return el => IsInput(el) && ((XElement)el).Value.Contains(val);
        }

        private Func<XNode, bool> Field(int d)
        {
            return XNodeHelper
                .CheckAny(IsInput)(d);
        }

        private Func<XNode, bool> RangeStart(int d)
        {
            return XNodeHelper
                .CheckAny(FieldStarts(Constants.Range.RangeStart))(d);
        }

        private Func<XNode, bool> RangeEnd(int d)
        {
            // Any input whose text contains "]" counts as the end of a range.
            return XNodeHelper
                .CheckAny(FieldHasContent(Constants.Range.RangeEnd))(d);
        }

        private Func<XNode, bool> TemplateBlockEnd(int d)
        {
            return XNodeHelper
                .CheckAny(FieldHasContent(Constants.Range.TemplateBlockEnd))(d);
        }

        private bool TableRowPredicate(XElement el)
        {
            return OO.Table.table_row == el.Name;
        }

        #endregion

        #region Actions

        private bool Crap(XNode n)
        {
            return false;
        }

        private string ExtractFieldValue(XElement field)
        {
            return field.Value;
        }

        #endregion
    }
}
