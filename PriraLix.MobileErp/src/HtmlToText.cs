using System.Linq;
using System.Net;
using HtmlAgilityPack;

namespace PriraLix.MobileErp
{
    public static class HtmlToText
    {
        static readonly string[] hiddenTags = { "head", "script", "style" };
        static readonly string[] lineTags = { "br", "p", "div", "tr", "li", "h1", "h2", "h3", "h4", "h5", "h6" };

        /// <summary>
        /// Plain text of an HTML text: tags dropped, line breaks after br and block elements,
        /// entities decoded.
        /// </summary>
        public static string ConvertHtml(string html)
        {
            if (string.IsNullOrEmpty(html))
                return html;
            var doc = new HtmlDocument();
            doc.LoadHtml(html);
            foreach (var n in doc.DocumentNode.Descendants().Where(n => hiddenTags.Contains(n.Name)).ToList())
                n.Remove();
            foreach (var n in doc.DocumentNode.Descendants().Where(n => lineTags.Contains(n.Name)).ToList())
                n.ParentNode.InsertAfter(doc.CreateTextNode("\n"), n);
            return WebUtility.HtmlDecode(doc.DocumentNode.InnerText);
        }

        /// <summary>
        /// Wraps a text in a block of the given font size (pt), its line breaks as br. With encode
        /// the text is plain and its HTML characters are escaped; without, it may hold markup.
        /// </summary>
        public static string ConvertToHtml(string text, bool encode, int fontSize)
        {
            var body = (encode ? WebUtility.HtmlEncode(text ?? string.Empty) : text ?? string.Empty).Replace("\r\n", "\n").Replace("\n", "<br>");
            return $"<div style='font-size:{fontSize}pt'>{body}</div>";
        }
    }
}
