/*
 * Fills an XML document template with data in two phases. Prepare rewrites marker elements under
 * Root in a fixed order: styles, then fields, then repeating ranges, then named templates. Bind
 * then serializes Root's template nodes into one expression string, evaluates it against the data
 * and LocalData, and parses the result back into the tree. The abstract members let a subclass say
 * which element names mean paragraphs, tables and rows, how markers are found, and what replaces
 * them. Load must run before Bind, because DocContent and Root come from the loaded document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Briraria.Delo.Utils.Composer.Elements;
using Briraria.Delo.Utils.Composer.Helpers;
using Range = Briraria.Delo.Utils.Composer.Elements.Range;

namespace Briraria.Delo.Utils.Composer.Processors
{
    public abstract class BaseXmlProcessor
    {
        private DataScope _localData;
        private Dictionary<string, string> _styleNames;
        private Dictionary<string, List<XNode>> _templates;

        protected abstract XName ParagraphName { get; }
        protected abstract XName TableName { get; }
        protected abstract XName TableRowName { get; }

        protected abstract IEnumerable<IReportElement> FindFields(IReportElementContainer container);
        protected abstract IEnumerable<IReportElementContainer> FindContainers(IReportElementContainer container);
        protected abstract Func<string, IReportElement> CreateReplacement(IReportElement el);

        public IReportElementContainer Root { get; set; }

        /// <summary>
        /// Created on first read, so subclasses and PrepareTemplates can store values without
        /// setting it first.
        /// </summary>
        protected DataScope LocalData
        {
            get { return _localData = _localData ?? new DataScope(); }
            set { _localData = value; }
        }

        protected Dictionary<string, string> StyleNames
        {
            get { return _styleNames = _styleNames ?? new Dictionary<string, string>(); }
            set { _styleNames = value; }
        }

        public string ContentRootPath { get; set; }

        public XDocument DocContent { get; private set; }

        protected Dictionary<string, List<XNode>> Templates
        {
            get { return _templates = _templates ?? new Dictionary<string, List<XNode>>(); }
            set { _templates = value; }
        }

        public void Load(string xmlPath)
        {
            ContentRootPath = xmlPath;
            DocContent = XDocument.Load(ContentRootPath);
        }

        protected virtual void PrepareStyles()
        {
        }

        /// <summary>
        /// PrepareTemplates runs last, so each template text it stores already has the field and
        /// range rewrites applied.
        /// </summary>
        protected void Prepare()
        {
            PrepareStyles();

            PrepareFields();
 
            PrepareRanges();

            PrepareTemplates();
        }

        public virtual void Bind(object data)
        {
            Prepare();

            // Serializing escapes '>' in text as "&gt;", so it is turned back into '>' before the
            // expression is evaluated.
            var str = new FormatExpression(string.Join(string.Empty, Root.Template.Select(el => el.ToString()).ToArray()).Replace("&gt;", ">")).Eval(data, LocalData);

            // The output may hold several top-level nodes, so it is wrapped in a single <t> root
            // to parse. Each node is inserted before the first template node, which keeps their
            // order before Root is deleted.
            XElement.Parse(string.Format("<t>{0}</t>", str)).Nodes().ToList().ForEach(el => Root.Template.First().AddBeforeSelf(el));

            ElementHelper.Delete(Root);
        }

        public virtual void Save(string outPath)
        {
            DocContent.Save(ContentRootPath);
        }

        protected virtual string GetNodeString(XNode node)
        {
            return node.ToString();
        }

        protected void Clear(IReportElementContainer element)
        {
            element.Head.ForEach(el => el.Remove());

            if (element.End != null)
                element.End.ForEach(el => el.Remove());
        }

        /// <summary>
        /// Returns the siblings strictly between start and end, with both excluded. end must be a
        /// following sibling of start, or this throws.
        /// </summary>
        protected List<XNode> FindBetween(XNode start, XNode end)
        {
            if (!start.NodesAfterSelf().Contains(end))
                throw new Exception("[Between] start and end are not on same level");

            return start.NodesAfterSelf().TakeWhile(node => node != end).ToList();
        }

        /// <summary>
        /// Climbs d levels from the first template node, replacing Template with that ancestor each
        /// time. For example, d=2 leaves the grandparent as the only node and raises Depth by 2.
        /// </summary>
        protected IReportElement GrowBy(IReportElement src, int d)
        {
            var srcEl = src.Template.First();

            for (var i = 0; i < d; i++)
            {
                src.Template = new List<XNode>(new[] { srcEl.Parent });
                src.Depth++;
                srcEl = srcEl.Parent;
            }

            return src;
        }

        protected virtual IReportElement Grow(IReportElement src, Func<XNode, bool> crap)
        {
            var srcEl = src.Template.First();

            // Keeps climbing while the parent's meaningful children are exactly the current
            // template. Children the predicate matches, and those With/IsEmpty count as empty, are
            // skipped. So the element grows to the largest ancestor that holds nothing else.
            while (srcEl.Parent.Nodes().Where(ch => !crap(ch)).Where(ch => !(ch as XElement).With(c => c.Value).IsEmpty()).SequenceEqual(src.Template))
            {
                src.Template = new List<XNode>(new[] { srcEl.Parent });
                src.Depth++;
                srcEl = srcEl.Parent;
            }

            return src;
        }

        protected virtual IReportElement CreateInplaceTemplate(IReportElementContainer r)
        {
            var templateName = r.GetTemplateName();
            IReportElement me = CreateReplacement(r)(templateName);
       
            // Brackets the replacement with list start and end markers for DataMember. This lets
            // the evaluator repeat it per item.
            me.Template.Insert(0, Constants.Range.StartList(r.DataMember));
            me.Template.Add(Constants.Range.EndList);

            // When the range began in a paragraph, the bracketed content is wrapped in a new
            // paragraph element of the same name.
            if (r.Head[0].Name() == ParagraphName.LocalName)
                me.Template = new List<XNode> { new XElement(ParagraphName, me.Template) };

            return me;
        }

        protected virtual Func<string, IReportElement> CreateTemplate(IReportElement el)
        {

            // Builds a Field whose Template is a single text node holding the given string, with
            // Content copied from the source element.
            return value =>

                 {
                     var text = new XText(value);

                     return new Field
                     {
                         Content = el.Content,
                         Template = new List<XNode> { text }
                     };
                 };
        }

        protected virtual void PrepareFields()
        {
            // ToList takes a snapshot before the tree is changed. Content containing "$" becomes
            // plain text; anything else goes through the subclass replacement.
            FindFields(Root).Where(f => f.Element == FieldType.Field).ToList().ForEach(f =>
                {
                    var me = f.Content.Contains("$") ? CreateTemplate(f)(f.Content) : CreateReplacement(f)(f.Content);

                    f.Template.Last().AddAfterSelf(me.Template);

                    f.Delete();
                });
        }

        protected virtual void PrepareRanges()
        {
            FindContainers(Root).Where(r => r.Element == FieldType.Row || r.Element == FieldType.Range).ToList().ForEach(r =>
            
                {
                if (r.DataMember.IsEmpty()) throw new Exception("[Prepare] " + r.Content + ": DataMember is empty");

                var templateName = r.GetTemplateName();

                    // A Range with a template name is replaced in place. A name starting with "{$"
                    // gives a text list expression, and any other name gives a replacement wrapped
                    // by CreateInplaceTemplate.
                    if (r.Element == FieldType.Range && !templateName.IsEmpty())
                    {

                        var en = Constants.Range.InplaceList(r.DataMember, templateName);

                        var me = templateName.StartsWith("{$") ? 
                            CreateTemplate(r)(en):
                            CreateInplaceTemplate(r);

                        r.Head.Last().AddAfterSelf(me.Template);
                        r.Delete();

                        return;
                    }

                    // Other rows and ranges keep their body and gain list markers around it. Clear
                    // then drops the opening and closing marker nodes.
                    r.Template.First().AddBeforeSelf(Constants.Range.StartList(r.DataMember));
                    r.Template.Last().AddAfterSelf(Constants.Range.EndList);

                    Clear(r);
                });
        }

        protected virtual void PrepareTemplates()
        {
            FindContainers(Root).Where(r => r.Element == FieldType.Template).ToList()
                .Foreach(t =>
                {
                    // Each template body is joined into one string and stored in LocalData under
                    // the template's name, for later lookup during evaluation.
                    LocalData.PutValue(t.GetTemplateName(), t.Template.Aggregate(new StringBuilder(), (acc, x) => acc.Append(GetNodeString(x))).ToString().Replace("&gt;", ">"));
                });

            // Template blocks are only definitions, so their head, body and end nodes are all
            // removed from the output.
            FindContainers(Root).Where(r => r.Element == FieldType.TemplateBlock).SelectMany(tb => new[] { tb.Head, tb.Template, tb.End }).Foreach(el => el.Remove());
        }

        protected virtual IReportElementContainer ExpandRow(IReportElement element)
        {
            // Walks up from the first element in the template to the nearest enclosing table row.
            // First throws if there is no such element or row.
            var row = element.Template.OfType<XElement>().First().AncestorsAndSelf().First(n => n.Name == TableRowName);
            
            return new Range
                {
                    Template = { row },
                    Content = element.Content,
                    Head = element.Template,
                    Depth = element.Depth
                };
        }
        
        public XElement FindParent(XName Name, XElement Element)
        {
            // Recurses through parents. An element with this name must exist among Element and its
            // ancestors.
            if (Element.Name != Name)
                return FindParent(Name, Element.Parent);
            return Element;
        }
    }
}
