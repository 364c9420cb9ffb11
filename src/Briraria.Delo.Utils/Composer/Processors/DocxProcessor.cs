/*
 * Fills a Word .docx template. The package is unpacked to a folder and word/document.xml is
 * loaded. Word fields (runs carrying fldChar begin/end, or fldSimple elements) are then located
 * and turned into field and container elements from their QUOTE instruction text. PrepareStyles
 * rewrites paragraph styles whose names start with "$" into braced expressions, records style
 * rules in LocalData and strips style blocks. Bind expands rtemplate elements, hands the tree to
 * the base binder, then repairs the XML so cells end in a paragraph, loose text sits in runs and
 * no paragraph is nested in another. Save writes the XML, repacks it to the output path and then
 * cleans up the unpacked files.
 */
namespace Briraria.Delo.Utils.Composer.Processors
{
    using Briraria.Delo.Utils.Composer;
    using Briraria.Delo.Utils.Composer.Elements;
    using Briraria.Delo.Utils.Composer.Helpers;
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    public class DocxProcessor : BaseXmlProcessor
    {
        /// <summary>
        /// Values of the w:fldCharType attribute on w:fldChar that open and close a complex field
        /// in WordprocessingML.
        /// </summary>
        private static string FieldEndMarker = "end";
        private static string FieldStartMarker = "begin";

        public DocxProcessor()
        {
        }

        /// <summary>
        /// The package must be unpacked before document.xml can be loaded; the root range's
        /// template is the list of children of the document element, so later field searches start
        /// there.
        /// </summary>
        public DocxProcessor(string templatePath)
        {
            this.Zipper = new ZipProcessor(templatePath);
            this.RootPath = this.Zipper.Decompress();
            string contentPath = Path.Combine(this.RootPath, this.ContentXmlPath);
            this.Load(contentPath);
            this.Root = new Briraria.Delo.Utils.Composer.Elements.Range();
            this.Root.Template = this.DocContent.Root.Nodes().ToList();
        }

        /// <summary>
        /// True for null and for property, language and bookmark nodes; ExpandRange passes it to
        /// Grow, and the paragraph flattening in Bind keeps such nodes in place instead of wrapping
        /// them in a paragraph.
        /// </summary>
        private bool Crap(XNode n)
        {
            if (n == null)
            {
                return true;
            }
            return new string[] { MS.W.rPr.LocalName, MS.W.pPr.LocalName, MS.W.lang.LocalName, MS.W.bookmarkStart.LocalName, MS.W.bookmarkEnd.LocalName }.Contains(n.Name());
        }

        protected override void PrepareStyles()
        {
            // Each style maps its styleId to its display name with spaces removed, so a style
            // named "$ Big Title" is known as "$BigTitle".
            var styles = XDocument.Load(Path.Combine(this.RootPath, this.StylesXmlPath)).Root.Elements(MS.W.style)
                .Select(s => new
                {
                    Id = s.Attribute(MS.W.styleId).With(id => id.Value),
                    Name = s.Element(MS.W.name).With(n => n.Attribute(MS.W.val)).With(v => v.Value.Replace(" ", ""))
                });
            // ToDictionary throws if styles.xml repeats a styleId.
            Dictionary<string, string> t_styles = styles.Where(s => s.Name.StartsWith("$")).ToDictionary(s => s.Id, s => s.Name);
            Dictionary<string, string> all_styles = styles.ToDictionary(s => s.Id, s => s.Name);

            // Paragraphs using a "$" style get their pStyle value replaced by the braced name, so
            // val="Heading1" whose style is named "$BigTitle" becomes "{$BigTitle}".
            this.DocContent.Descendants(MS.W.pStyle)
                .Select(n => new
                {
                    StyleId = n.Attribute(MS.W.val).With(a => a.Value),
                    StyleAttr = n.Attribute(MS.W.val),
                    Node = n
                })
                .Where(s => !s.StyleId.IsEmpty())
                .Where(n => t_styles.Keys.Contains(n.StyleId))
                .Foreach(n => n.StyleAttr.Value = string.Format("{{{0}}}", t_styles[n.StyleId]));

            List<IReportElementContainer> styleRules = this.FindContainers(this.Root).Where(r => r.Element == FieldType.StyleRule).ToList();
            // Each quoted name returned by FindBetween is replaced in the rule text by the id of
            // the first style whose space-free name matches it; First throws when no style has
            // that name.
            Func<IReportElement, string> extract_style_rule = el =>
            {
                string rule = this.ExtractFieldValue(el.Template);
                return rule.FindBetween("'", "'", true)
                    .Select(c => new
                    {
                        Actual = c,
                        Name = c.Trim('\''),
                        Id = all_styles.Where(st => st.Value == c.Trim('\'')).First().Key
                    })
                    .Aggregate(rule, (acc, c) => acc.Replace(c.Actual, c.Id));
            };
            // Each converted rule is stored in LocalData under an id cut from the container's
            // content.
            styleRules
                .Select(sr => new { Id = sr.Content.Between(" ", string.Empty, false), Content = extract_style_rule(sr) })
                .Foreach(sr => this.LocalData.PutValue(sr.Id, sr.Content));

            // All nodes of style blocks, head, body and end, are removed so they do not reach the
            // output.
            this.FindContainers(this.Root)
                .Where(r => r.Element == FieldType.StyleBlock)
                .SelectMany(tb => new List<XNode>[] { tb.Head, tb.Template, tb.End })
                .Foreach(el => el.Remove());
        }

        public override void Bind(object data)
        {
            // Fields are collected into a list first because each rtemplate pass removes and
            // inserts nodes. DataMember holds two comma-separated parts: a w: element name used to
            // find the element to repeat (for example tbl), and the text placed before => in the
            // format expression together with that element's XML.
            this.FindFields(this.Root).Where(f => f.Content.Contains("[rtemplate")).ToList().ForEach(n => {
                string[] rtemplateArgs = n.DataMember.Trim().Split(',');
                XElement firstTable = this.FindParent(MS.W.ns + rtemplateArgs[0], n.Template.First().ElementsAfterSelf().First());
                n.Template.ForEach(e => e.Remove());
                // The field nodes are removed before the element is serialised, so the marker is
                // not copied into the rendered output; the expression is prefixed with
                // {$encode=html} and evaluated against data.
                FormatExpression expression = new FormatExpression($"{{$encode=html}}{{{rtemplateArgs[1]}=>{firstTable.ToString()}}}");
                string template = expression.Eval(data);
                // The result may hold several top-level elements, so it is wrapped in a temporary
                // root to be parsed.
                XElement element = XElement.Parse($"<temp>{template}</temp>");
                IReportElementContainer range = new Briraria.Delo.Utils.Composer.Elements.Range();
                range.Template.AddRange(element.Nodes());
                List<IReportElement> firstrows = (from f in this.FindFields(range)
                    where f.Content.Contains("[row")
                    select f).ToList();
                // When the rendered XML contains a [row field, the nodes of the first one are
                // inserted before the first run of the first paragraph inside the siblings that
                // follow the first w:tc, and the first top-level element of the result is dropped.
                if (firstrows.Count > 0)
                {
                    XElement rNode = element.Descendants().Where(e => e.Name == MS.W.tc).First().ElementsAfterSelf().Descendants().Where(e => e.Name == MS.W.p).First().Descendants().Where(e => e.Name == MS.W.r).First();
                    firstrows.First().Template.ForEach(t => rNode.AddBeforeSelf(t));
                    element.Elements().First().Remove();
                }
                // The rendered elements go where the original element stood; the original is
                // removed last because it serves as the insertion anchor.
                element.Elements().Foreach(e => firstTable.AddBeforeSelf(e));
                firstTable.Remove();
            });
            // After base binding, each w:tc whose last child is not a paragraph gets an empty w:p
            // appended, since WordprocessingML cells must end with a paragraph. Bare text nodes
            // directly inside paragraphs are wrapped in w:r/w:t; the text nodes are listed first
            // so replacing them does not disturb the enumeration.
            base.Bind(data);
            (from n in this.DocContent.Descendants()
                where (n.Name == MS.W.tc) && (n.Elements().Last().Name != MS.W.p)
                select n.Elements().Last()).Foreach(el => el.AddAfterSelf(new XElement(MS.W.p)));
            (from n in this.DocContent.Descendants()
                where n.Name == MS.W.p
                from t in n.Nodes().OfType<XText>()
                select t).ToList().ForEach(n => n.ReplaceWith(new XElement(MS.W.r, new XElement(MS.W.t, n.Value))));
            // Maps a sibling of a nested paragraph: pPr and rPr become null, which ReplaceWith
            // ignores, so they are dropped; paragraphs and nodes accepted by Crap stay as they
            // are; any other element, such as a run, is wrapped in a new paragraph.
            Func<XElement, XElement> crapper = ch => ch.Name == MS.W.pPr || ch.Name == MS.W.rPr ? null : this.Crap(ch) || ch.Name == MS.W.p ? ch : new XElement(MS.W.p, ch);
            XElement subConainer = null;
            // Each pass re-queries the tree because the previous replacement changed it, and the
            // loop stops when no paragraph directly contains another.
            while ((subConainer = (from n in this.DocContent.Descendants()
                where n.Name == MS.W.p
                from p in n.Elements(MS.W.p)
                select p).FirstOrDefault()) != null)
            {
                // The outer paragraph is replaced by its children in order, so p[pPr, r1, p2, r2]
                // becomes p[r1], p2, p[r2] and the outer pPr is lost.
                XElement[] content = subConainer.ElementsBeforeSelf().Select(crapper).Concat(new XElement[] { subConainer }).Concat(subConainer.ElementsAfterSelf().Select(crapper)).ToArray();
                subConainer.Parent.ReplaceWith(content);
            }
        }

        public override void Save(string outPath)
        {
            // The base save runs before packing, and Clean runs last, after the package has been
            // written to outPath.
            base.Save(outPath);
            this.Zipper.Compress(outPath);
            this.Zipper.Clean();
        }

        private Func<XNode, bool> FieldEnd(int d) => XNodeHelper.CheckAny(this.IsFieldPart(FieldEndMarker))(d);

        /// <summary>
        /// Depth is fixed at 0 for every search. Each descendant that opens a field yields one
        /// field: an fldSimple element on its own, or the begin run, the nodes FindBetween returns,
        /// and the end nodes. The field's instruction text becomes its Content.
        /// </summary>
        protected override IEnumerable<IReportElement> FindFields(IReportElementContainer container)
        {
            int depth = 0;
            return container.Template.SelectMany(el =>
                el.Descendants().Where(this.FieldStart(depth)).Select(start => {
                    if (start.Name() == MS.W.fldSimple.LocalName)
                    {
                        return new XNode[] { start }.ToList();
                    }
                    // First throws if no end run follows the begin run among its siblings.
                    List<XNode> end = this.FindAfter(start, depth, this.FieldEnd).First();
                    List<XNode> between = this.FindBetween(start, end.First());
                    return new XNode[] { start }.Concat(between).Concat(end).ToList();
                }))
                .Select(els => {
                    Field field = new Field();
                    field.Template.AddRange(els);
                    field.Content = this.ExtractFieldValue(field.Template);
                    return field;
                })
                .ToList();
        }

        protected override IEnumerable<IReportElementContainer> FindContainers(IReportElementContainer container)
        {
            // Only repeater fields become containers. Rows go to ExpandRow; ranges, templates and
            // style rules close at a range end marker; template blocks close at a template block
            // end; style blocks close at a style block end. Any other repeater kind throws with
            // its content.
            return (from f in this.FindFields(container)
                where f.IsRepeater()
                select f.Element == FieldType.Row ? this.ExpandRow(f) : ((f.Element == FieldType.Range) || (f.Element == FieldType.Template)) ? this.ExpandRange(f, this.RangeEnd) : ((f.Element == FieldType.TemplateBlock) ? this.ExpandRange(f, this.TemplateBlockEnd) : ((f.Element == FieldType.StyleBlock) ? this.ExpandRange(f, this.StyleBlockEnd) : ((f.Element == FieldType.StyleRule) ? this.ExpandRange(f, this.RangeEnd) : throw new Exception("[FindContainers] not a container: " + f.Content))))).ToList();
        }

        /// <summary>
        /// The replacement is a single run carrying the field's first node's run properties and the
        /// value as its text; because that rPr already has a parent, it is copied into the new run.
        /// </summary>
        protected override Func<string, IReportElement> CreateReplacement(IReportElement el) =>
            value => {
                XElement run = new XElement(MS.W.r);
                XElement runProperties = (el.Template.First() as XElement).Element(MS.W.rPr);
                run.Add(runProperties);
                XElement text = new XElement(MS.W.t);
                text.Value = value;
                run.Add(text);
                return new Field { Content = el.Content, Template = new List<XNode> { run } };
            };

        private IReportElementContainer ExpandRange(IReportElement element, Func<int, Func<XNode, bool>> endPredicate)
        {
            // findEnd keeps growing the element by one step until an end matching the predicate
            // appears among the siblings after its last node.
            this.Grow(element, this.Crap);
            Func<List<XNode>> findEnd = () => {
                List<XNode> found = this.FindAfter(element.Template.Last(), element.Depth, endPredicate).FirstOrDefault();
                while (found == null)
                {
                    this.GrowBy(element, 1);
                    found = this.FindAfter(element.Template.Last(), element.Depth, endPredicate).FirstOrDefault();
                }
                return found;
            };
            // A closed repeater gets no end tag and its Template falls back to the head nodes;
            // otherwise Template is the nodes between the head's last node and the end's first
            // node.
            List<XNode> endTag = element.IsClosedRepeater() ? null : findEnd();
            List<XNode> head = element.Template;
            List<XNode> template = endTag.With(_ => this.FindBetween(head.Last(), endTag.First()));
            return new Briraria.Delo.Utils.Composer.Elements.Range { Content = element.Content, Head = head, Depth = element.Depth, Template = template ?? head, End = endTag };
        }

        private string ExtractFieldValue<T>(IEnumerable<T> field) where T : XNode
        {
            // Instruction text is gathered in document order from instrText elements and from the
            // instr attribute of fldSimple, since a complex field may split its instruction over
            // several runs.
            List<string> parts = (from el in field.SelectMany(el => el.Descendants())
                where (el.Name() == MS.W.instrText.LocalName) || (el.Name() == MS.W.fldSimple.LocalName)
                select (el.Name() == MS.W.fldSimple.LocalName) ? ((XElement) el).Attribute(MS.W.instr).Value : el.Value()).ToList();
            // Aggregate without a seed throws on an empty sequence, so a field with no instruction
            // returns an empty string.
            if (parts.Count == 0)
            {
                return string.Empty;
            }
            // The joined text is cut between "QUOTE " and " \*" and trimmed of spaces and double
            // quotes, so a cut of "[row items]" with its quotes ends up as [row items].
            return parts.Aggregate((acc, el) => acc + el).Between("QUOTE ", " \\*", false).Trim(new char[] { ' ', '"' });
        }

        private Func<XNode, bool> FieldStart(int d) => XNodeHelper.CheckAny(this.IsFieldPart(FieldStartMarker))(d);

        private IEnumerable<List<XNode>> FindAfter(XNode start, int depth, Func<int, Func<XNode, bool>> predicate)
        {
            // Each match is extended up to the next field end, so a hit becomes the whole field
            // from its begin run to its end run; the sequence is lazy and callers take only the
            // first hit.
            Func<XNode, bool> end_pred = this.FieldEnd(depth);
            return start.NodesAfterSelf().Where(predicate(depth)).Select(n => {
                List<XNode> elements = new List<XNode>();
                elements.Add(n);
                // An fldSimple also passes the end test, so it is returned alone.
                if (end_pred(n))
                {
                    return elements;
                }
                List<XNode> place = n.NodesAfterSelf().TakeWhile(cont_el => !end_pred(cont_el)).ToList();
                if (place.Count == 0)
                {
                    return elements;
                }
                // The node right after the last collected one is the end run that stopped
                // TakeWhile, and it is added to close the field.
                elements.AddRange(place.Concat(new XElement[] { place.Last().ElementsAfterSelf().First() }));
                return elements;
            });
        }

        private bool TableRowPredicate(XElement el) =>
            this.TableRowName == el.Name;

        private Func<XNode, bool> FieldHasContent(string t) =>
            el => {
                // An fldSimple is checked through its instr attribute. A complex field is checked
                // only at its begin run, using that run and the siblings after it that come before
                // the end run.
                if (el.Name() == MS.W.fldSimple.LocalName)
                {
                    return this.ExtractFieldValue(new XNode[] { el }).Contains(t);
                }
                return this.FieldStart(0)(el) && new XElement[] { (XElement) el }.Concat(((XElement) el).ElementsAfterSelf()).TakeWhile(sib => !this.FieldEnd(0)(sib))
                    .With(sib => this.ExtractFieldValue(sib))
                    .Return(fv => fv.Contains(t), false);
            };

        /// <summary>
        /// True for an element with a w:fldChar child whose fldCharType equals t, and for any
        /// fldSimple element regardless of t, so an fldSimple counts as both field start and field
        /// end.
        /// </summary>
        private Func<XNode, bool> IsFieldPart(string t) =>
            el => el is XElement element
                && (element.Element(MS.W.fldChar).With(fld => fld.Attribute(MS.W.fldCharType)).With(chr => chr.Value) == t
                    || element.Name == MS.W.fldSimple);

        private Func<XNode, bool> RangeStart(int d) =>
            XNodeHelper.CheckAny(this.FieldHasContent(Constants.Range.RangeStart))(d);

        private Func<XNode, bool> RangeEnd(int d) =>
            XNodeHelper.CheckAny(this.FieldHasContent(Constants.Range.RangeEnd))(d);

        private Func<XNode, bool> StyleBlockEnd(int d) =>
            XNodeHelper.CheckAny(this.FieldHasContent(Constants.Style.StyleBlockEnd))(d);

        private Func<XNode, bool> TemplateBlockEnd(int d) =>
            XNodeHelper.CheckAny(this.FieldHasContent(Constants.Range.TemplateBlockEnd))(d);

        protected string RootPath { get; set; }

        /// <summary>
        /// Paths of the main document part and the styles part, relative to the unpacked package
        /// folder.
        /// </summary>
        protected string ContentXmlPath =>
            Path.Combine(new string[] { "word", "document.xml" });

        protected string StylesXmlPath =>
            Path.Combine(new string[] { "word", "styles.xml" });

        protected ZipProcessor Zipper { get; set; }

        /// <summary>
        /// Element names the base processor uses for paragraphs, tables and table rows.
        /// </summary>
        protected override XName ParagraphName =>
            MS.W.p;

        protected override XName TableName =>
            MS.W.tbl;

        protected override XName TableRowName =>
            MS.W.tr;
    }
}
