/*
 * Tests the Composer helpers one area at a time: salted password hashes, reversed hex, URL, Base64
 * and XPath string encoding, key-value readers over request values, form fields and XML, temporary
 * file and directory handling, and the impersonation and exception-wrapping delegates. Each test
 * builds its own input inline, so the tests share no state.
 */
using System.Collections.Specialized;
using System.Xml;
using Briraria.Delo.Utils.Composer.Helpers;
using Xunit;

namespace Briraria.Delo.Utils.Tests;

public class HelperTests
{
    [Fact]
    public void PasswordHash_ConfirmsOnlyTheRightPassword()
    {
        var hash = PasswordHashHelper.NewDbHash("secret");

        Assert.True(PasswordHashHelper.ConfirmPassword(hash, "secret"));
        Assert.False(PasswordHashHelper.ConfirmPassword(hash, "Secret"));
        // Hashing the same password twice gives different strings, so stored hashes can only be
        // checked through ConfirmPassword, not by comparing strings.
        Assert.NotEqual(hash, PasswordHashHelper.NewDbHash("secret"));
    }

    [Fact]
    public void PasswordHash_RejectsUnknownTypeAndWrongLength()
    {
        var hash = PasswordHashHelper.NewDbHash("secret");

        // A hash whose first character is changed to '#' must throw, and so must a hash one
        // character too long; a wrong password on a well-formed hash returns false instead.
        Assert.Throws<PasswordHashHelper.PasswordHashHelperException>(() => PasswordHashHelper.ConfirmPassword("#" + hash.Substring(1), "secret"));
        Assert.Throws<PasswordHashHelper.PasswordHashHelperException>(() => PasswordHashHelper.ConfirmPassword(hash + "A", "secret"));
    }

    [Fact]
    public void ReverseHex_WritesLowByteLast()
    {
        // Bytes are written back to front, so {FF,1B,0A} becomes 0A1BFF, and parsing reverses them
        // again in either letter case; an odd-length string or a non-hex digit throws
        // InvalidOperationException.
        Assert.Equal("0A1BFF", ReverseHex.FromByteArray(new byte[] { 0xFF, 0x1B, 0x0A }));
        Assert.Equal(new byte[] { 0xFF, 0x1B, 0x0A }, ReverseHex.ToByteArray("0a1bFF"));
        Assert.Throws<InvalidOperationException>(() => ReverseHex.ToByteArray("ABC"));
        Assert.Throws<InvalidOperationException>(() => ReverseHex.ToByteArray("0G"));
    }

    [Fact]
    public void StringEncoder_UrlBase64AndXPathLiteral()
    {
        var url = StringEncoder.EncodeToBase64ForURL("a b&c=д");
        // The space becomes '+', '&' and '=' are percent-escaped, and the Cyrillic letter becomes
        // its two UTF-8 bytes D0 B4; decoding restores the original text.
        Assert.Equal("a+b%26c%3D%D0%B4", url);
        Assert.Equal("a b&c=д", StringEncoder.DecodeFromBase64ForURL(url));

        Assert.Equal("0L/RgNC40LLQtdGC", StringEncoder.Base64Encode("привет"));
        Assert.Equal("привет", StringEncoder.Base64Decode("0L/RgNC40LLQtdGC"));

        // The quote style depends on the content: an apostrophe forces double quotes and a double
        // quote forces apostrophes. A string holding both is split into a concat() whose parts
        // each use the quote they lack.
        Assert.Equal("\"it's\"", StringEncoder.XPathLiteral("it's"));
        Assert.Equal("'say \"x\"'", StringEncoder.XPathLiteral("say \"x\""));
        Assert.Equal("concat(\"it's \", '\"', \"x\", '\"')", StringEncoder.XPathLiteral("it's \"x\""));
    }

    [Fact]
    public void KeyValueReaders_ReadRequestFormXmlAndSynonyms()
    {
        Assert.Equal("1", new RequestValues(new NameValueCollection { ["id"] = "1" })["id"]);

        var form = new XmlDocument();
        // The button input named a is skipped, so a reads 1. A textarea gives its text, a select
        // gives its selected option, and an unknown name gives null.
        form.LoadXml("<form><input name='a' value='1'/><input type='button' name='a' value='go'/><textarea name='t'>2</textarea><select name='s'><option value='1'/><option value='3' selected='selected'/></select></form>");
        var inputs = new InputValues(form);
        Assert.Equal(new object[] { "1", "2", "3", null }, new[] { inputs["a"], inputs["t"], inputs["s"], inputs["x"] });

        form.LoadXml("<form><input name='a'/><textarea name='a'/></form>");
        // Two fields sharing a name throw a plain Exception while the reader is being built, not
        // on lookup.
        Assert.Throws<Exception>(() => new InputValues(form));

        var xml = new XmlDocument();
        xml.LoadXml("<r><p name='a' v='x'>A</p><p name='a'>A2</p><q>Q</q></r>");
        // Elements are keyed by their name attribute and give their inner text; the indexer
        // returns the first duplicate and GetValueAt reaches later ones by position.
        var pairs = new XmlKVP(xml.DocumentElement.GetElementsByTagName("p").OfType<XmlElement>().ToArray());
        Assert.Equal("A", pairs["a"]);
        Assert.Equal("A2", pairs.GetValueAt("a", 1));
        Assert.False(pairs.Contains("b"));
        // Setting ValAttr switches the value source to that attribute, so the same key now reads
        // x.
        pairs.ValAttr = "v";
        Assert.Equal("x", pairs["a"]);

        // Keys here come from node names rather than from a name attribute.
        var nodes = new XmlNodeKVP(xml.DocumentElement.ChildNodes.Cast<XmlNode>().ToArray());
        Assert.Equal("Q", nodes["q"]);

        // The lambda maps a requested key to an underlying key; because it returns null for q, the
        // raw key is unreachable through this reader and reads as null.
        var synonyms = new SynonymsKVP(nodes, key => key == "question" ? "q" : null);
        Assert.Equal("Q", synonyms["question"]);
        Assert.Null(synonyms["q"]);
    }

    [Fact]
    public void FileHelper_TempPlacesAreRemovedAndTreesCopied()
    {
        // UsingTempDir passes a temporary directory to the callback, returns the callback's result
        // and deletes the directory afterwards, which the check after the call relies on.
        var dir = FileHelper.UsingTempDir(tmp =>
        {
            Directory.CreateDirectory(Path.Combine(tmp, "a", "b"));
            File.WriteAllText(Path.Combine(tmp, "a", "b", "f.txt"), "x");
            File.WriteAllText(Path.Combine(tmp, "a", "g.txt"), "y");

            var copy = Path.Combine(tmp, "copy");
            // Subdirectories are copied recursively and keep their relative layout.
            FileHelper.CopyDirectory(Path.Combine(tmp, "a"), copy);
            Assert.Equal("x", File.ReadAllText(Path.Combine(copy, "b", "f.txt")));
            Assert.Equal("y", File.ReadAllText(Path.Combine(copy, "g.txt")));

            FileHelper.DeleteDirectory(copy);
            Assert.False(Directory.Exists(copy));
            Assert.True(FileHelper.TryDeleteDirectory(Path.Combine(tmp, "a")));
            // TryDeleteDirectory reports true for a path that does not exist, as well as after
            // removing a non-empty tree.
            Assert.True(FileHelper.TryDeleteDirectory(Path.Combine(tmp, "missing")));
            return tmp;
        });
        Assert.False(Directory.Exists(dir));

        // The file from UsingTempFile is likewise gone once the callback returns.
        var file = FileHelper.UsingTempFile(tmp =>
        {
            File.WriteAllText(tmp, "z");
            return tmp;
        });
        Assert.False(File.Exists(file));
    }

    [Fact]
    public void ImpersonatorAndExceptionHelper_RunTheGivenAction()
    {
        // Only the delegate's result is checked; the credentials are arbitrary strings.
        Assert.Equal(42, ImpersonatorDI.RunImpersonated<int>(() => 42, "user", "domain", "password"));

        var cleaned = false;
        // Try is curried: first the cleanup, then the message, then the work. The IOException
        // surfaces as an ApplicationException that carries the message and keeps the original as
        // InnerException, and the cleanup has run.
        var error = Assert.Throws<ApplicationException>(() => ExceptionHelper.Try(() => cleaned = true)("не удалось")(() => throw new IOException("disk")));
        Assert.True(cleaned);
        Assert.Equal("не удалось", error.Message);
        Assert.IsType<IOException>(error.InnerException);
    }
}
