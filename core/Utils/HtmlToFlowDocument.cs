/*
 * Parses the HTML with HtmlAgilityPack and rebuilds it recursively as WPF inlines inside one
 * paragraph. Tags other than the formatting ones become plain spans, so their text is kept but
 * their styling is dropped.
 */
using System.Text.RegularExpressions;
using System.Windows.Documents;
using System.Windows.Media;
using HtmlAgilityPack;

namespace Telsavex.Core.Utils
{
    /// <summary>Turns a notice's HTML into a FlowDocument: text, line and block breaks, bold, italic, underline.</summary>
    public static class HtmlToFlowDocument
    {
        public static FlowDocument ParseHtml(string html, FontFamily fontFamily, double fontSize, double width)
        {
            var source = new HtmlDocument();
            // Null HTML loads as an empty document and gives an empty paragraph.
            source.LoadHtml(html ?? string.Empty);
            var paragraph = new Paragraph(Convert(source.DocumentNode));
            return new FlowDocument(paragraph) { FontFamily = fontFamily, FontSize = fontSize, PageWidth = width };
        }

        private static Inline Convert(HtmlNode node)
        {
            // Entities are decoded before whitespace is collapsed, so runs of spaces and newlines
            // become one space, as a browser shows them.
            if (node.NodeType == HtmlNodeType.Text)
                return new Run(Regex.Replace(HtmlEntity.DeEntitize(node.InnerText), @"\s+", " "));
            if (node.Name == "br")
                return new LineBreak();

            Span span = node.Name switch
            {
                "b" or "strong" => new Bold(),
                "i" or "em" => new Italic(),
                "u" => new Underline(),
                _ => new Span()
            };
            // Comment nodes skip this loop and become empty spans.
            if (node.NodeType == HtmlNodeType.Element || node.NodeType == HtmlNodeType.Document)
                foreach (var child in node.ChildNodes)
                    span.Inlines.Add(Convert(child));
            // Block elements get a line break after their content, so each paragraph or list item
            // starts on a new line.
            if (node.Name is "p" or "div" or "li" or "tr" or "h1" or "h2" or "h3" or "h4" or "h5" or "h6")
                span.Inlines.Add(new LineBreak());
            return span;
        }
    }
}
