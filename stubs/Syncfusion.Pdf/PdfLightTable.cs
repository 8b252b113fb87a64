// Stands in for Syncfusion's light table (Syncfusion.Pdf.Tables): a table of text cells with a
// header, alternating row styles, backgrounds and borders, drawn row by row onto as many pages as
// it needs; handed on to PDFsharp through PdfGraphics.
using System.Collections.Generic;
using System.Linq;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.Pdf.Tables
{
    public class PdfCellStyle
    {
        internal readonly PdfFont Font;
        internal readonly PdfBrush FontBrush;
        internal readonly PdfPen BorderPen;

        public PdfCellStyle(PdfFont font, PdfBrush fontBrush, PdfPen borderPen)
        {
            Font = font;
            FontBrush = fontBrush;
            BorderPen = borderPen;
        }

        public PdfBrush BackgroundBrush { get; set; }

        public PdfStringFormat StringFormat { get; set; }
    }

    public class PdfLightTableStyle
    {
        public bool ShowHeader { get; set; }

        public float CellPadding { get; set; }

        public PdfCellStyle DefaultStyle { get; set; }

        public PdfCellStyle AlternateStyle { get; set; }

        public PdfCellStyle HeaderStyle { get; set; }
    }

    public class PdfColumn
    {
        internal readonly string Name;

        public PdfColumn(string columnName)
        {
            Name = columnName;
        }

        public float Width { get; set; }
    }

    public class PdfColumnCollection
    {
        internal readonly List<PdfColumn> Items = new List<PdfColumn>();

        public PdfColumn this[int index] => Items[index];

        public void Add(PdfColumn column) => Items.Add(column);
    }

    public class PdfRowCollection
    {
        internal readonly List<object[]> Items = new List<object[]>();

        public void Add(object[] values) => Items.Add(values);
    }

    public class PdfLightTableLayoutResult : PdfLayoutResult
    {
        internal PdfLightTableLayoutResult(PdfPage page, RectangleF bounds) : base(page, bounds)
        {
        }
    }

    public class PdfLightTable
    {
        public PdfLightTableStyle Style { get; } = new PdfLightTableStyle();

        public PdfColumnCollection Columns { get; } = new PdfColumnCollection();

        public PdfRowCollection Rows { get; } = new PdfRowCollection();

        /// <summary>
        /// Draws the header (when shown) and the rows from location down; odd rows take the
        /// alternate style when there is one. A row that does not fit goes on a new page.
        /// </summary>
        public PdfLightTableLayoutResult Draw(PdfPage page, PointF location)
        {
            var rows = new List<KeyValuePair<object[], PdfCellStyle>>();
            if (Style.ShowHeader)
                rows.Add(new KeyValuePair<object[], PdfCellStyle>(Columns.Items.Select(c => (object)c.Name).ToArray(), Style.HeaderStyle ?? Style.DefaultStyle));
            for (int i = 0; i < Rows.Items.Count; i++)
                rows.Add(new KeyValuePair<object[], PdfCellStyle>(Rows.Items[i], i % 2 == 1 && Style.AlternateStyle != null ? Style.AlternateStyle : Style.DefaultStyle));

            float pad = Style.CellPadding, y = location.Y, top = y;
            foreach (var row in rows)
            {
                var style = row.Value;
                var cells = Columns.Items.Select((c, i) => Layout.Wrap(i < row.Key.Length ? row.Key[i]?.ToString() : null, style.Font, c.Width - 2 * pad)).ToList();
                float height = cells.Max(c => c.Count) * style.Font.Height + 2 * pad;
                if (Layout.NeedsNewPage(page, y, height))
                {
                    page = page.Owner.Add();
                    y = top = Layout.Margin;
                }
                float x = location.X;
                for (int i = 0; i < cells.Count; i++)
                {
                    // A column whose Width was never set is drawn zero wide here; Syncfusion
                    // shares the width among such columns.
                    var box = new RectangleF(x, y, Columns.Items[i].Width, height);
                    if (style.BackgroundBrush != null)
                        page.Graphics.FillRectangle(style.BackgroundBrush, box);
                    if (style.BorderPen != null)
                        page.Graphics.DrawRectangle(style.BorderPen, box);
                    page.Graphics.DrawLines(cells[i], style.Font, style.FontBrush, x + pad, y + pad, box.Width - 2 * pad, style.StringFormat);
                    x += box.Width;
                }
                y += height;
            }
            return new PdfLightTableLayoutResult(page, new RectangleF(location.X, top, Columns.Items.Sum(c => c.Width), y - top));
        }
    }
}
