// Stands in for Syncfusion's PDF drawing (Syncfusion.Pdf.Graphics): pens, brushes, TrueType fonts,
// paths, transforms, strings and text that wraps and flows onto new pages; handed on to PDFsharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using Syncfusion.Drawing;
using Sharp = PdfSharp.Pdf;

namespace Syncfusion.Pdf.Graphics
{
    public struct PdfColor
    {
        readonly byte r, g, b;

        public PdfColor(byte red, byte green, byte blue)
        {
            r = red;
            g = green;
            b = blue;
        }

        internal XColor ToXColor(float alpha) => XColor.FromArgb((int)(alpha * 255), r, g, b);
    }

    public abstract class PdfBrush
    {
        internal PdfColor Color;
    }

    public class PdfSolidBrush : PdfBrush
    {
        public PdfSolidBrush(PdfColor color)
        {
            Color = color;
        }
    }

    public static class PdfBrushes
    {
        public static PdfBrush Black { get; } = new PdfSolidBrush(new PdfColor(0, 0, 0));

        public static PdfBrush White { get; } = new PdfSolidBrush(new PdfColor(255, 255, 255));

        public static PdfBrush LightGray { get; } = new PdfSolidBrush(new PdfColor(211, 211, 211));

        public static PdfBrush LightBlue { get; } = new PdfSolidBrush(new PdfColor(173, 216, 230));
    }

    public class PdfPen
    {
        internal readonly PdfColor Color;
        internal readonly float Width;

        public PdfPen(PdfColor color, float width)
        {
            Color = color;
            Width = width;
        }
    }

    public static class PdfPens
    {
        public static PdfPen LightGray { get; } = new PdfPen(new PdfColor(211, 211, 211), 1);
    }

    public abstract class PdfFont
    {
        static readonly XGraphics measure = XGraphics.CreateMeasureContext(new XSize(10000, 10000), XGraphicsUnit.Point, XPageDirection.Downwards);
        internal XFont Font;

        internal float Height => (float)Font.GetHeight();

        internal float Width(string text)
        {
            lock (measure)
                return (float)measure.MeasureString(text, Font).Width;
        }

        public SizeF MeasureString(string text) => new SizeF(Width(text), Height);
    }

    public class PdfTrueTypeFont : PdfFont
    {
        public PdfTrueTypeFont(Stream fontStream, float size)
        {
            Font = new XFont(FontFiles.Register(fontStream), size, XFontStyleEx.Regular, new XPdfFontOptions(Sharp.PdfFontEncoding.Unicode));
        }
    }

    /// <summary>
    /// Serves PDFsharp the font files handed to PdfTrueTypeFont, each under a name made from its
    /// bytes.
    /// </summary>
    class FontFiles : IFontResolver
    {
        static readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();

        static FontFiles()
        {
            GlobalFontSettings.FontResolver = new FontFiles();
        }

        internal static string Register(Stream stream)
        {
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            var data = copy.ToArray();
            string name;
            using (var sha = SHA256.Create())
                name = "font" + BitConverter.ToString(sha.ComputeHash(data)).Replace("-", "");
            lock (files)
                files[name] = data;
            return name;
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            lock (files)
                return files.ContainsKey(familyName) ? new FontResolverInfo(familyName) : null;
        }

        public byte[] GetFont(string faceName)
        {
            lock (files)
                return files.TryGetValue(faceName, out var data) ? data : null;
        }
    }

    public class PdfPath
    {
        /// <summary>
        /// Connected lines; a line that does not start where the last one ended starts a new figure.
        /// </summary>
        internal readonly List<List<PointF>> Figures = new List<List<PointF>>();

        public int PointCount => Figures.Sum(f => f.Count);

        public void AddLine(PointF point1, PointF point2)
        {
            var figure = Figures.LastOrDefault();
            if (figure == null || figure[figure.Count - 1] != point1)
                Figures.Add(figure = new List<PointF> { point1 });
            figure.Add(point2);
        }

        public void AddPath(PdfPath path) => Figures.AddRange(path.Figures);
    }

    public class PdfGraphics
    {
        readonly Sharp.PdfPage page;
        XGraphics graphics;
        float alpha = 1;

        internal PdfGraphics(Sharp.PdfPage page)
        {
            this.page = page;
        }

        XGraphics g => graphics ?? (graphics = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append));

        public SizeF ClientSize => new SizeF((float)page.Width.Point, (float)page.Height.Point);

        public void Save() => g.Save();

        /// <summary>
        /// Applies to the pens and brushes of everything drawn afterwards.
        /// </summary>
        public void SetTransparency(float alpha) => this.alpha = alpha;

        public void TranslateTransform(float offsetX, float offsetY) => g.TranslateTransform(offsetX, offsetY);

        public void ScaleTransform(float scaleX, float scaleY) => g.ScaleTransform(scaleX, scaleY);

        public void RotateTransform(float angle) => g.RotateTransform(angle);

        public void DrawPath(PdfPen pen, PdfPath path)
        {
            var xpen = xPen(pen);
            foreach (var figure in path.Figures)
                g.DrawLines(xpen, figure.Select(p => new XPoint(p.X, p.Y)).ToArray());
        }

        public void DrawString(string s, PdfFont font, PdfBrush brush, PointF point) =>
            g.DrawString(s, font.Font, xBrush(brush), point.X, point.Y, XStringFormats.TopLeft);

        public void DrawRectangle(PdfPen pen, RectangleF rectangle) =>
            g.DrawRectangle(xPen(pen), rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);

        internal void FillRectangle(PdfBrush brush, RectangleF rectangle) =>
            g.DrawRectangle(xBrush(brush), rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);

        /// <summary>
        /// Draws wrapped lines from y down, the first at the top of the box, aligned in the box.
        /// </summary>
        internal void DrawLines(IEnumerable<string> lines, PdfFont font, PdfBrush brush, float x, float y, float width, PdfStringFormat format)
        {
            foreach (var line in lines)
            {
                var left = format?.Alignment == PdfTextAlignment.Right ? x + width - font.Width(line) : x;
                DrawString(line, font, brush, new PointF(left, y));
                y += font.Height;
            }
        }

        internal void Close()
        {
            graphics?.Dispose();
            graphics = null;
            alpha = 1;
        }

        XPen xPen(PdfPen pen) => new XPen(pen.Color.ToXColor(alpha), pen.Width) { LineCap = XLineCap.Round, LineJoin = XLineJoin.Round };

        XBrush xBrush(PdfBrush brush) => new XSolidBrush(brush.Color.ToXColor(alpha));
    }

    public enum PdfTextAlignment
    {
        Left,
        Right
    }

    public enum PdfVerticalAlignment
    {
        Top
    }

    public enum PdfWordWrapType
    {
        WordOnly
    }

    public enum PdfTextDirection
    {
        None,
        RightToLeft
    }

    /// <summary>
    /// Text is always wrapped between words and laid out from the top; a right-to-left direction
    /// is kept but not applied (PDFsharp writes characters in the order given).
    /// </summary>
    public class PdfStringFormat
    {
        internal readonly PdfTextAlignment Alignment;

        public PdfStringFormat(PdfTextAlignment alignment)
        {
            Alignment = alignment;
        }

        public PdfWordWrapType WordWrap { get; set; }

        public PdfVerticalAlignment LineAlignment { get; set; }

        public PdfTextDirection TextDirection { get; set; }
    }

    public class PdfLayoutResult
    {
        internal PdfLayoutResult(PdfPage page, RectangleF bounds)
        {
            Page = page;
            Bounds = bounds;
        }

        public PdfPage Page { get; }

        public RectangleF Bounds { get; }
    }

    public class PdfTextElement
    {
        readonly string text;
        readonly PdfFont font;
        readonly PdfBrush brush;

        public PdfTextElement(string text, PdfFont font, PdfBrush brush)
        {
            this.text = text;
            this.font = font;
            this.brush = brush;
        }

        public PdfStringFormat StringFormat { get; set; }

        /// <summary>
        /// Wraps the text to the box's width and draws it from the box's top; lines that do not
        /// fit above the page's bottom margin go on new pages. The result holds the last page and
        /// the text's bounds there.
        /// </summary>
        public PdfLayoutResult Draw(PdfPage page, RectangleF layoutRectangle)
        {
            float y = layoutRectangle.Y, top = y;
            foreach (var line in Layout.Wrap(text, font, layoutRectangle.Width))
            {
                if (Layout.NeedsNewPage(page, y, font.Height))
                {
                    page = page.Owner.Add();
                    y = top = Layout.Margin;
                }
                page.Graphics.DrawLines(new[] { line }, font, brush, layoutRectangle.X, y, layoutRectangle.Width, StringFormat);
                y += font.Height;
            }
            return new PdfLayoutResult(page, new RectangleF(layoutRectangle.X, top, layoutRectangle.Width, y - top));
        }
    }

    static class Layout
    {
        /// <summary>
        /// Top and bottom margin of pages that text or tables flow onto.
        /// </summary>
        internal const float Margin = 20;

        internal static bool NeedsNewPage(PdfPage page, float y, float height) =>
            y > Margin && y + height > page.Graphics.ClientSize.Height - Margin;

        /// <summary>
        /// Splits the text at line breaks, then between words so that each line fits the width;
        /// a word longer than the width stays whole on a line of its own.
        /// </summary>
        internal static List<string> Wrap(string text, PdfFont font, float width)
        {
            var lines = new List<string>();
            foreach (var paragraph in (text ?? "").Replace("\r", "").Split('\n'))
            {
                var line = "";
                foreach (var word in paragraph.Split(' '))
                {
                    var longer = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && font.Width(longer) > width)
                    {
                        lines.Add(line);
                        line = word;
                    }
                    else
                        line = longer;
                }
                lines.Add(line);
            }
            return lines;
        }
    }
}
