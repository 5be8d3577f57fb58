using System.Globalization;
using System.Text;
namespace DefenseManager.Core
{
    /// <summary>
    /// Literals that are safe to paste into the UI's inline scripts.
    /// </summary>
    public static class JsText
    {
        private const char LineSeparator = '\u2028';
        private const char ParagraphSeparator = '\u2029';

        /// <summary>A JavaScript string literal: quotes and backslashes escaped; control characters, '&lt;'
        /// and the line and paragraph separators as \u escapes, so that "&lt;/script&gt;" in a name
        /// cannot end an inline script block.</summary>
        public static string Literal(string? text)
        {
            var json = new StringBuilder((text?.Length ?? 0) + 2).Append('"');
            var value = text ?? "";
            for (var i = 0; i < value.Length; i++)
            {
                var c = value[i];
                if (c >= 0x20 && c is not ('<' or LineSeparator or ParagraphSeparator)) { if (c is '"') json.Append("\\\""); else if (c is '\\') json.Append("\\\\"); else json.Append(c); continue; }
                json.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
            }
            return json.Append('"').ToString();
        }
    }
}
