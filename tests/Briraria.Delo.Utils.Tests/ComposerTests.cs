/*
 * Builds small Word (.docx) and OpenDocument (.odt) templates as zip archives in the temp folder.
 * It runs DocxComposer and OdtComposer over one shared Report, then reopens the saved output and
 * compares the text of each body-level element with the expected merge result. Both composer tests
 * use the same field program: an html-encoding directive, a Title field, a table row repeated per
 * item, a paragraph range repeated per item, and a named template inserted into a later paragraph.
 * A third test pins how FindBetween and BetweenMax behave when the closing marker is missing.
 */
using System.IO.Compression;
using System.Xml.Linq;
using Briraria.Delo.Utils.Composer.Helpers;
using Xunit;

namespace Briraria.Delo.Utils.Tests;

public class ComposerTests
{
    /// <summary>
    /// WordprocessingML main namespace; it is used both to build the template XML and to look up
    /// the body, t and tr elements in the output.
    /// </summary>
    private const string W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

    public class Report
    {
        public string Title { get; set; }
        public List<Line> Items { get; set; }
    }

    public class Line
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Title and item names contain &amp;, &lt; and &gt;, so the tests check that markup characters
    /// reach the output as plain text. The assertions compare decoded XML text values, so the
    /// expected strings show the raw characters.
    /// </summary>
    private static readonly Report Data = new()
    {
        Title = "A & B <C>",
        Items = new() { new() { Name = "x<1>" }, new() { Name = "y&2" } }
    };

    /// <summary>
    /// Writes each (entry name, text) pair as an entry of a new archive with a unique temp name and
    /// returns its path; the caller deletes it. Each writer is disposed before the next entry is
    /// created, because an archive in Create mode allows only one open entry stream at a time. The
    /// archive is disposed on return, so the file is complete before the caller opens it.
    /// </summary>
    private static string MakeZip(string extension, params (string Name, string Text)[] entries)
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        foreach (var (name, text) in entries)
        {
            using var writer = new StreamWriter(zip.CreateEntry(name).Open());
            writer.Write(text);
        }
        return path;
    }

    /// <summary>
    /// The null-forgiving GetEntry means a missing entry fails the test with a
    /// NullReferenceException rather than returning empty text.
    /// </summary>
    private static string ReadEntry(string path, string name)
    {
        using var zip = ZipFile.OpenRead(path);
        using var reader = new StreamReader(zip.GetEntry(name)!.Open());
        return reader.ReadToEnd();
    }

    // Поле в сложной форме: begin, instrText, separate, end
    private static string Field(string content) =>
        $"<w:r><w:fldChar w:fldCharType=\"begin\"/></w:r><w:r><w:instrText> QUOTE \"{content}\" \\* MERGEFORMAT </w:instrText></w:r>" +
        "<w:r><w:fldChar w:fldCharType=\"separate\"/></w:r><w:r><w:t>…</w:t></w:r><w:r><w:fldChar w:fldCharType=\"end\"/></w:r>";

    [Fact]
    public void DocxComposer_BindsFieldsRowsAndRanges()
    {
        // The body holds, in order: the encoding directive with a w:fldSimple Title field; a
        // one-row table whose row field repeats it per item; a [r ...] range spanning three
        // paragraphs; a [templates] block defining $line; and a centered paragraph that inserts
        // $line.
        var document = $"<w:document xmlns:w=\"{W}\"><w:body>" +
            $"<w:p>{Field("{$encode=html}")}<w:fldSimple w:instr=\" QUOTE &quot;{{Title}}&quot; \\* MERGEFORMAT \"><w:r><w:t>«Title»</w:t></w:r></w:fldSimple></w:p>" +
            $"<w:tbl><w:tr><w:tc><w:p>{Field("[row {Items}]")}{Field("{Name}")}</w:p></w:tc></w:tr></w:tbl>" +
            $"<w:p>{Field("[r {Items}")}</w:p><w:p><w:r><w:t>item </w:t></w:r>{Field("{Name}")}</w:p><w:p>{Field("]")}</w:p>" +
            $"<w:p>{Field("[templates]")}</w:p><w:p>{Field("[t $line")}</w:p><w:p><w:r><w:t>- </w:t></w:r>{Field("{Title}")}</w:p><w:p>{Field("]")}</w:p><w:p>{Field("[endtemplates]")}</w:p>" +
            $"<w:p><w:pPr><w:jc w:val=\"center\"/></w:pPr><w:r><w:t>Head: </w:t></w:r>{Field("{$line}")}</w:p>" +
            "</w:body></w:document>";
        // The template package holds only document.xml and an empty styles part.
        var template = MakeZip(".docx", ("word/document.xml", document), ("word/styles.xml", $"<w:styles xmlns:w=\"{W}\"/>"));
        // ChangeExtension swaps .docx for .out.docx on the same temp name; finally deletes both
        // files even when an assertion fails.
        var output = Path.ChangeExtension(template, ".out.docx");
        try
        {
            var composer = new DocxComposer(template);
            composer.Bind(Data);
            composer.Save(output);

            var body = XDocument.Parse(ReadEntry(output, "word/document.xml")).Root!.Element(XName.Get("body", W))!;
            // Joins all w:t text under each direct body child, one string per paragraph or table.
            // The table yields "x<1>y&2" because both repeated rows sit in one tbl. Marker-only
            // paragraphs and the template definition yield no entries, so the test expects them
            // removed.
            var texts = body.Elements().Select(x => string.Concat(x.Descendants(XName.Get("t", W)).Select(t => t.Value))).ToList();
            // абзац шаблона, вставленный внутрь абзаца, выносится на уровень тела без свойств внешнего абзаца
            Assert.Equal(new[] { "A & B <C>", "x<1>y&2", "item x<1>", "item y&2", "Head: ", "- A & B <C>" }, texts);
            // Every body child must be p or tbl, which shows the inserted template paragraph was
            // not left nested inside the Head paragraph.
            Assert.All(body.Elements(), x => Assert.Contains(x.Name.LocalName, new[] { "p", "tbl" }));
            // Two w:tr in total: the single template row became one row per item.
            Assert.Equal(2, body.Descendants(XName.Get("tr", W)).Count());
        }
        finally
        {
            File.Delete(template);
            File.Delete(output);
        }
    }

    [Fact]
    public void FindBetween_TakesTheRestWhenEndIsMissing()
    {
        // With no closing brace after b, the last match runs to the end of the string, so '{b'
        // yields 'b'.
        Assert.Equal(new[] { "a", "b" }, "{a} {b".FindBetween("{", "}", false));
        // With the last argument true the markers are kept, so the unmatched final quote leaves
        // only its opening mark: 'b.
        Assert.Equal(new[] { "'a'", "'b" }, "'a' 'b".FindBetween("'", "'", true));
        // An empty end marker takes everything after the first start marker, inner spaces
        // included.
        Assert.Equal(new[] { "a b" }, "x a b".FindBetween(" ", string.Empty, false));
        Assert.Equal("a", "x {a".BetweenMax("{", "}", false));
        // The start marker is absent and markers are kept, and the test expects the whole input
        // back.
        Assert.Equal("x {a}", "x {a}".BetweenMax("(", "}", true));
    }

    [Fact]
    public void OdtComposer_BindsTextInputFieldsRowsAndRanges()
    {
        // Declares the ODF office, text and table namespaces on the root of content.xml.
        const string ns = "xmlns:office=\"urn:oasis:names:tc:opendocument:xmlns:office:1.0\" xmlns:text=\"urn:oasis:names:tc:opendocument:xmlns:text:1.0\" xmlns:table=\"urn:oasis:names:tc:opendocument:xmlns:table:1.0\"";
        // Same field program as the docx test, but each field is a text:text-input holding the
        // expression, and literal text such as 'item ' sits directly in the paragraph.
        var content = $"<office:document-content {ns}><office:body><office:text>" +
            "<text:p><text:text-input>{$encode=html}</text:text-input><text:text-input>{Title}</text:text-input></text:p>" +
            "<table:table><table:table-row><table:table-cell><text:p><text:text-input>[row {Items}]</text:text-input><text:text-input>{Name}</text:text-input></text:p></table:table-cell></table:table-row></table:table>" +
            "<text:p><text:text-input>[r {Items}</text:text-input></text:p><text:p>item <text:text-input>{Name}</text:text-input></text:p><text:p><text:text-input>]</text:text-input></text:p>" +
            "<text:p><text:text-input>[templates]</text:text-input></text:p><text:p><text:text-input>[t $line</text:text-input></text:p><text:p>- <text:text-input>{Title}</text:text-input></text:p>" +
            "<text:p><text:text-input>]</text:text-input></text:p><text:p><text:text-input>[endtemplates]</text:text-input></text:p><text:p>Head: <text:text-input>{$line}</text:text-input></text:p>" +
            "</office:text></office:body></office:document-content>";
        var template = MakeZip(".odt", ("mimetype", "application/vnd.oasis.opendocument.text"), ("content.xml", content));
        var output = Path.ChangeExtension(template, ".out.odt");
        try
        {
            var composer = new OdtComposer(template);
            composer.Bind(Data);
            composer.Save(output);

            // The mimetype entry must survive unchanged in the saved package.
            Assert.Equal("application/vnd.oasis.opendocument.text", ReadEntry(output, "mimetype"));
            var text = XDocument.Parse(ReadEntry(output, "content.xml")).Descendants(XName.Get("text", "urn:oasis:names:tc:opendocument:xmlns:office:1.0")).Single();
            // текст абзаца, в который вставлен абзац шаблона, сохраняется
            Assert.Equal(new[] { "A & B <C>", "x<1>y&2", "item x<1>", "item y&2", "Head: ", "- A & B <C>" }, text.Elements().Select(x => x.Value));
            // Two table rows: the template row was repeated once per item.
            Assert.Equal(2, text.Descendants(XName.Get("table-row", "urn:oasis:names:tc:opendocument:xmlns:table:1.0")).Count());
        }
        finally
        {
            File.Delete(template);
            File.Delete(output);
        }
    }
}
