using System;
using System.Net;
using System.Text.RegularExpressions;

namespace outlook2jira
{
    /// <summary>
    /// Turns a mail's HTML into text for a Jira description or comment: WikifyContent rewrites the
    /// formatting as Jira wiki markup while the tags are still there, StripHTML then leaves the
    /// plain text, and removeUnwantedWikiSyntax clears what would break the markup in Jira.
    /// </summary>
    public static class TextUtils
    {
        private const RegexOptions OPTIONS = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        /// <summary>
        /// Bold, italic, underline, struck text, links, lists and headings become wiki markup.
        /// Line breaks are written as br tags, so StripHTML keeps them.
        /// </summary>
        public static string WikifyContent(string html)
        {
            html = Regex.Replace(html, @"<(b|strong)\b[^>]*>(.*?)</\1\s*>", m => wrap(m.Groups[2].Value, "*"), OPTIONS);
            html = Regex.Replace(html, @"<(i|em)\b[^>]*>(.*?)</\1\s*>", m => wrap(m.Groups[2].Value, "_"), OPTIONS);
            html = Regex.Replace(html, @"<(u|ins)\b[^>]*>(.*?)</\1\s*>", m => wrap(m.Groups[2].Value, "+"), OPTIONS);
            html = Regex.Replace(html, @"<(s|strike|del)\b[^>]*>(.*?)</\1\s*>", m => wrap(m.Groups[2].Value, "-"), OPTIONS);
            html = Regex.Replace(html, @"<a\b[^>]*?href\s*=\s*[""']([^""']+)[""'][^>]*>(.*?)</a\s*>", m =>
            {
                string text = StripHTML(m.Groups[2].Value);
                return String.IsNullOrEmpty(text) || text.Equals(m.Groups[1].Value) ? "[" + m.Groups[1].Value + "]" : "[" + text + "|" + m.Groups[1].Value + "]";
            }, OPTIONS);
            html = Regex.Replace(html, @"<(ul|ol)\b[^>]*>(.*?)</\1\s*>", m =>
                Regex.Replace(m.Groups[2].Value, @"<li\b[^>]*>", "<br>" + (m.Groups[1].Value.ToLower() == "ol" ? "# " : "* "), OPTIONS) + "<br>", OPTIONS);
            html = Regex.Replace(html, @"<h([1-6])\b[^>]*>(.*?)</h\1\s*>", "<br>h$1. $2<br>", OPTIONS);
            return html;
        }

        private static string wrap(string content, string markup)
        {
            // Jira only takes the markup when it touches the text, so the spaces go outside.
            string text = content.Trim();
            return StripHTML(text).Equals("") ? content : " " + markup + text + markup + " ";
        }

        /// <summary>
        /// The text without head, styles, scripts, comments, tags or entities. Line breaks come from
        /// br tags and the ends of paragraphs, divs, table rows and headings.
        /// </summary>
        public static string StripHTML(string html)
        {
            string text = Regex.Replace(html, @"<(head|style|script)\b[^>]*>.*?</\1\s*>", "", OPTIONS);
            text = Regex.Replace(text, @"<!--.*?-->", "", OPTIONS);
            text = Regex.Replace(text, @"\s+", " ");
            text = Regex.Replace(text, @"<br\b[^>]*>|</(p|div|tr|h[1-6])\s*>", "\n", OPTIONS);
            text = Regex.Replace(text, @"<[^>]*>", "");
            text = WebUtility.HtmlDecode(text).Replace('\u00A0', ' ');
            text = Regex.Replace(text, @" *\n *", "\n");
            text = Regex.Replace(text, @" {2,}", " ");
            return Regex.Replace(text, @"\n{3,}", "\n\n").Trim();
        }

        /// <summary>
        /// Removes Outlook's placeholders of inline images ([cid:...]), escapes braces, which would
        /// open a macro in Jira, and joins runs of empty lines.
        /// </summary>
        public static string removeUnwantedWikiSyntax(string text)
        {
            text = Regex.Replace(text, @"\[cid:[^\]]*\]", "");
            text = text.Replace("{", "\\{").Replace("}", "\\}");
            return Regex.Replace(text, @"(\r?\n[ \t]*){3,}", Environment.NewLine + Environment.NewLine);
        }
    }
}
