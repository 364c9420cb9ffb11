/*
 * Holds the marker strings and small text factories the composer uses to recognise and rebuild
 * template markup. Field expressions are wrapped in braces. Bracketed markers name ranges, rows,
 * templates, template blocks and style blocks. ElementHelper classifies field text by testing
 * these prefixes, so a prefix that extends another must keep being tested first there.
 */
using Briraria.Delo.Utils.Composer.Helpers;
using System.Linq;
using System.Xml.Linq;

namespace Briraria.Delo.Utils.Composer
{
    public static class Constants
    {
        public static class Field
        {
            public static string ExpStart = "{";
            public static string ExpEnd = "}";

            /// <summary>
            /// Takes the text between the first "{" and the last "}", without the braces: "{name}"
            /// gives "name". BetweenMax throws when neither brace is present.
            /// </summary>
            public static System.Func<string, string> DataMember =
                src =>
                    src.BetweenMax (ExpStart, ExpEnd, false);
        }

        public static class Template
        {
            /// <summary>
            /// Returns the third brace-delimited segment of the source; ElementAt throws when there
            /// are fewer than three.
            /// </summary>
            public static System.Func<string, string> Name =
                src =>
                    src
                    .FindBetween (Field.ExpStart, Field.ExpEnd, false)
                    .ElementAt (2);
        }

        public static class Range
        {
            public static System.Func<string, XNode> StartList
            {
                get
                {
                    // Builds an opening list node, e.g. "items" gives the text "{items=>"; the
                    // doubled braces are format escapes.
                    return dm => new XText (string.Format ("{{{0}=>", dm));
                }
            }

            public static System.Func<string, string, string> InplaceList
            {
                get
                {
                    // For "items" and "row" this produces "{items=>row}".
                    return (dm, tn) =>
                        string.Format ("{{{0}=>{1}}}", dm, tn);
                }
            }

            public static XNode EndList
            {
                // A new XText is created on every read, so each use gets its own unparented node.
                get
                {
                    return new XText ("}");
                }
            }

            public static string BlockStart = "[";
            public static string BlockEnd = "]";

            /// <summary>
            /// This also starts with RangeStart, which is why rows are classified before ranges.
            /// </summary>
            public static string RowStart = "[row";

            public static string RangeStart = "[r";
            public static string RangeEnd = "]";

            public static string TemplateBlockStart = "[templates]";
            public static string TemplateBlockEnd = "[endtemplates]";

            public static string TemplateStart = "[t";
            public static string TemplateEnd = "]";
        }

        public static class Style
        {
            public static string StyleBlockStart = "[styles]";
            public static string StyleBlockEnd = "[endstyles]";

            public static string StyleRuleStart = "[sr";
            public static string StyleRuleEnd = "]";
        }
    }
}
