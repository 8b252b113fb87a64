/*
 * Draws a record's titles and values into a PDF as a two-column table below the previous layout
 * result. The new layout result is handed back through the ref parameter, so later drawing
 * continues beneath the table.
 */
using System.Collections.Generic;

namespace PriraLix.MobileErp
{
    public partial class Action
    {
        /// <summary>
        /// The PDF form of appendFieldItems: the record's fields as "title: value" in a two-column
        /// table under the title, columns swapped for right-to-left.
        /// </summary>
        private void appendPDFFieldItems(Syncfusion.Pdf.Graphics.PdfFont font, ref Syncfusion.Pdf.Graphics.PdfLayoutResult result, List<ListField> listFields, List<PageField> pageFields, RecordList recList)
        {
            string[,] titles = null;
            string[,] fields = null;

            TitlesAndFields(listFields, pageFields, recList, ref titles, ref fields);

            // With nothing to draw or no earlier layout to place it under, result is left
            // unchanged.
            if (titles == null || titles.GetLength(0) == 0 || result == null)
                return;

            var table = new Syncfusion.Pdf.Tables.PdfLightTable();
            table.Style.ShowHeader = false;
            table.Style.CellPadding = 1;
            table.Style.DefaultStyle = tableStyle(font, Syncfusion.Pdf.Graphics.PdfBrushes.White);
            // Each column gets half of the client width less 10. For example, a width of 500 gives
            // two columns of 245.
            float width = (result.Page.Graphics.ClientSize.Width - 10) / 2;
            for (int j = 0; j < 2; j++)
            {
                table.Columns.Add(new Syncfusion.Pdf.Tables.PdfColumn(string.Empty));
                table.Columns[j].Width = width;
            }
            for (int i = 0; i < titles.GetLength(0); i++)
            {
                string[] row = new string[2];
                for (int j = 0; j < 2; j++)
                {
                    // An empty title gives the bare value.
                    string text = !string.IsNullOrEmpty(titles[i, j]) ? titles[i, j] + ": " + fields[i, j] : fields[i, j];
                    // Under right-to-left, j = 0 lands at index 1, the right column.
                    row[Translate.RTL ? 1 - j : j] = text ?? string.Empty;
                }
                table.Rows.Add(row);
            }
            // The table goes at the previous result's left edge, 10 below its bottom.
            result = table.Draw(result.Page, new Syncfusion.Drawing.PointF(result.Bounds.Left, result.Bounds.Bottom + 10));
        }
    }
}
