using System.Net;
using System.Text;

namespace Briraria.Delo.Utils
{
    /// <summary>
    /// The ForURL pair does URL percent-encoding, not Base64: a space becomes '+'. Output of one
    /// must be read only by the other.
    /// </summary>
    public static class StringEncoder
    {
        /// <summary>
        /// Кодирует строку для добавления в ссылку. Превращает форматированную
        /// строку в линейную.
        /// 
        /// Полученную строку необходимо передавать в DecodeFromBase64ForURL
        /// </summary>
        /// <param name="s">
        /// DataSource данных подлежащих кодированию для использованию в ссылках
        /// </param>
        /// <returns>
        /// Представление строки, в котором удалены символы форматирования
        /// </returns>
        public static string EncodeToBase64ForURL(string s)
        {
            return WebUtility.UrlEncode(s);
        }

        /// <summary>
        /// Раскодирует строку из ссылки с учетом символов форматирования.
        /// Превращает линейную строку в форматированную.
        /// </summary>
        /// <param name="s">
        /// DataSource закодированной строки
        /// </param>
        /// <returns>
        /// Исходная форматированная строка
        /// </returns>
        public static string DecodeFromBase64ForURL(string s)
        {
            return WebUtility.UrlDecode(s);
        }

        /// <summary>
        /// Кодирует строку в кодировке UTF-8 в строку в формате Base64
        /// </summary>
        /// <param name="plainText">
        /// Строка UTF-8 для кодирования
        /// </param>
        /// <returns>
        /// Представление строки в кодировке Base64
        /// </returns>
        public static string Base64Encode(string plainText)
        {
            // Throws on null input.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
        }

        /// <summary>
        /// Раскодирует строку из Base64 в обычную строку в кодировке UTF-8
        /// </summary>
        /// <param name="base64EncodedData">
        /// Строка в кодировке Base64
        /// </param>
        /// <returns>
        /// Исходная строка UTF-8
        /// </returns>
        public static string Base64Decode(string base64EncodedData)
        {
            // Throws FormatException when the input is not valid Base64.
            var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
            return Encoding.UTF8.GetString((base64EncodedBytes));
        }

        /// <summary>
        /// XPath 1.0 literals cannot escape quotes, so the literal is wrapped in whichever quote
        /// the value lacks, or built with concat when it contains both.
        /// </summary>
        public static string XPathLiteral(string value)
        {
            // if the value contains only single or double quotes, construct
            // an XPath literal
            if (!value.Contains("\""))
            {
                return "\"" + value + "\"";
            }
            if (!value.Contains("'"))
            {
                return "'" + value + "'";
            }

            // if the value contains both single and double quotes, construct an
            // expression that concatenates all non-double-quote substrings with
            // the quotes, e.g.:
            //
            //    concat("foo", '"', "bar")
            var sb = new StringBuilder();
            sb.Append("concat(");
            // Example: a'b"c splits into ["a'b", "c"] and yields concat("a'b", '"', "c"). Empty
            // pieces are dropped, so ""x yields concat('"', '"', "x").
            string[] substrings = value.Split('"');
            for (var i = 0; i < substrings.Length; i++)
            {
                var needComma = (i > 0);
                if (substrings[i] != "")
                {
                    if (i > 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append("\"");
                    sb.Append(substrings[i]);
                    sb.Append("\"");
                    needComma = true;
                }
                if (i < substrings.Length - 1)
                {
                    // A comma is needed after any earlier piece or earlier quote, which is
                    // whenever i > 0 or a piece was just written.
                    if (needComma)
                    {
                        sb.Append(", ");
                    }
                    sb.Append("'\"'");
                }
            }
            sb.Append(")");
            return sb.ToString();
        }

    }
}
