/*
 * Positions the editable page cells of a catalog list row, plus the gallery picture, the borders
 * and the swipe panels, inside the row's CustomLayout. layoutPageCells measures each PageCellView,
 * splits the available width among cells that share a row and places them top to bottom. When a
 * cell does not fit, lineBreak tries new row splits of its group, grows the row height and lays
 * the cells out again. A successful layout stores each cell's rectangles in the parent
 * RecordListView, so later rows can copy them through fastPageCellsLayout instead of measuring
 * again.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using PriraLix.MobileErp.Models;

namespace PriraLix.MobileErp
{
    public partial class ListCell : ViewCell
    {
        #region Methods
        #region PageEdit

        /// <summary>
        /// Gallery cells with the image above the text are centred. Any other cell is start-aligned
        /// on Android, and end-aligned on other platforms when the UI is right-to-left. The
        /// property is only written when the value changes.
        /// </summary>
        static void setHorizontalAlignment(ListCellLabel child, bool isGallery, GalleryViewMode galleryImageState)
        {
            if (child == null)
                return;
            TextAlignment align = TextAlignment.Center;
            if (isGallery && (galleryImageState == GalleryViewMode.ImageUp))
                align = TextAlignment.Center;
            else if (Device.RuntimePlatform == "Android")
                align = TextAlignment.Start;
            else
                align = Translate.RTL ? TextAlignment.End : TextAlignment.Start;
            if (align != child.HorizontalTextAlignment)
                child.HorizontalTextAlignment = align;
        }

        /// <summary>
        /// Joins the Text of every FirstFieldText part into one string and returns what
        /// StartsWithRTL reports for it.
        /// </summary>
        private static bool hasRTLInFields(ListField lf)
        {
            return string.Join(string.Empty, lf.FirstFieldText.Select(c => c.Text)).StartsWithRTL();
        }

        /// <summary>
        /// Shrinks a child on the icon line so its text clears the icons. Only applies when the
        /// line has icons and text that is not empty. The text is measured with the platform
        /// service at the list font size.
        /// </summary>
        private void makeTextInTheMiddle(bool iconLine, string displayText, double iconsSize, ref double childWidth, ref double xPoint)
        {
            if (!iconLine || string.IsNullOrEmpty(displayText))
                return;

            double textSize = DependencyService.Get<ISystemMethods>().MeasureString(displayText, null, listCellViewFontSize);

            // The text must be narrower than the cell minus room for icons on both sides. For
            // example, with CellWidth 300 and iconsSize 40 the text must be under 220 wide, and
            // then childWidth loses 40. In left-to-right mode xPoint also moves 40 to the right.
            if (iconsSize > 0 && textSize < CellWidth - (iconsSize * 2))
            {
                childWidth -= iconsSize;
                if (!Translate.RTL)
                    xPoint += iconsSize;
            }
        }
        /// <summary>
        /// The theme font size is divided by cellsInRowFactor, so rows that show several cells side
        /// by side use smaller text.
        /// </summary>
        private double listCellViewFontSize => Theme.ListCellViewFontSize / cellsInRowFactor;

        /// <summary>
        /// Returns -1 when every field was placed, or when fast layouts were applied or there are
        /// no edit fields. Returns the index of the first cell that could not fit, and returns
        /// currentLine in design mode. The main call (isMain) starts line breaking on failure.
        /// lineBreak calls it with isMain false, a trial isSameLine array and a count that limits
        /// how many cells are processed.
        /// </summary>
        private int layoutPageCells(int currentLine, double iconsSize, double pictureSize, bool isMain = true, bool[] isSameLine = null, int count = -1)
        {
            var record = BindingContext as ListRecord;
            if (record.CatalogEditFields == null ||
                record.CatalogEditFields.Count == 0)
                return -1;

            // In design mode the entries are hidden and nothing is placed.
            if (DesignModeEnabled)
            {
                makeEntriesVisible(false);
                return currentLine;
            }
            else if (App.IsDesignApp)
                makeEntriesVisible(true);
            double cellHeight = CatalogListView.PageCellHeight;

            // When the list already holds stored rectangles, they are reused and no measuring is
            // done. Fields that are not PageCellNotEdit get twice the base cell height.
            if (mainList?.HasFastLayouts == true)
            {
                double height = cellHeight * ((record.CatalogEditFields[0].FieldFormat == PageFieldFormats.PageCellNotEdit) ? 1 : 2);
                double width = CellWidth - ((IsGalleryMode && GalleryImageState == GalleryViewMode.ImageOnSide) ? pictureSize : 0) -
                    (currentLine == 1 ? iconsSize : 0);

                fastPageCellsLayout(width, height, currentLine, IsGalleryMode, pictureSize);
                return -1;
            }

            // The measuring pass below runs only when one of the size caches is missing. Each
            // array is sized to the number of edit fields and indexed by field position.
            bool newCells = cellMinSizes == null || cellDesiredSizes == null || cellWidthForLayout == null;
            if (cellMinSizes == null)
                cellMinSizes = new double[record.CatalogEditFields.Count];
            if (cellDesiredSizes == null)
                cellDesiredSizes = new double[record.CatalogEditFields.Count];
            if (cellWidthForLayout == null)
                cellWidthForLayout = new double[record.CatalogEditFields.Count];
            // Without a trial array, the row grouping comes from each field's SameCatalogLine
            // flag.
            if (isSameLine == null)
                isSameLine = copyFields(record.CatalogEditFields);
            if (isMain)
                mainList?.ResetFastLayouts();
            var layout = base.View as CustomLayout;
            double baseHeight = listCellViewFirstLineHeightSize;
            double iconLine = listCellViewLineHeightSize;
            int length = (record.CatalogEditFields == null) ? 0 : record.CatalogEditFields.Count;
            int currIndex = 0;
            bool gallery = IsGalleryMode;
            // Carousel rows start at 0. Other rows start below the borders, the first line, the
            // icon lines before currentLine and the picture if it sits above the text. Example:
            // BorderWidth 1, currentLine 3, iconLine 20, baseHeight 30 and no picture give 2 + 40
            // + 30 = 72.
            double yPoint = IsCarouselMode ? 0: BorderWidth * 2 + ((currentLine > 0) ? (currentLine - 1) : 0) * iconLine + baseHeight +
                (gallery && (GalleryImageState == GalleryViewMode.ImageUp)? pictureSize : 0);
            double xPoint = 0;
            double cellSameLineYPointDiff = 0;

            bool fastLayouts = isMain && mainList?.HasFastLayouts == true;
            // The first flag is skipped because field 0 always starts a row.
            bool anyCellInSameLine = isSameLine.Skip(1).Any(v => v);
            bool canContinueLayout = false;
            // Measuring pass: it binds each field to its view and records the view's minimum and
            // desired widths. calculatePageCellWidth later uses these widths to share a row.
            if (newCells)
                foreach (var child in layout.Children.Where(r => r is PageCellView))
                {
                    // Trial layouts from lineBreak only handle the first count cells.
                    if (!isMain && count >= 0 && currIndex >= count)
                        break;
                    if (currIndex >= length || !(child is PageCellView pageView))
                        (child).IsVisible = false;
                    else
                    {
                        if (!pageView.IsVisible)
                            pageView.IsVisible = true;

                        if (pageView.FontSize != (int)listCellViewFontSize)
                            pageView.FontSize = (int)listCellViewFontSize;

                        double height = cellHeight * ((record.CatalogEditFields[currIndex].FieldFormat == PageFieldFormats.PageCellNotEdit) ? 1 : 2);
                        if (pageView.BindingContext != record.CatalogEditFields[currIndex])
                            pageView.BindingContext = record.CatalogEditFields[currIndex];
                        cellMinSizes[currIndex] = pageView.CellMinimumWidth(height);
                        cellDesiredSizes[currIndex] = pageView.DesiredWidth(CellWidth, height);
                        currIndex++;
                    }
                }

            currIndex = 0;
            // Placement pass: every view is bound to its field, sized and positioned. Views beyond
            // the field count, or without a binding context, are hidden.
            foreach (var child in layout.Children.Where(r => r is PageCellView))
            {
                if (!isMain && count >= 0 && currIndex >= count)
                    break;
                if (currIndex >= length || !(child is PageCellView pageView) || pageView.BindingContext == null)
                    (child).IsVisible = false;
                else
                {
                    if (!pageView.IsVisible)
                        pageView.IsVisible = true;

                    double height = cellHeight * ((record.CatalogEditFields[currIndex].FieldFormat == PageFieldFormats.PageCellNotEdit) ? 1 : 2);
                    double pictureOffset = (Translate.RTL && gallery && GalleryImageState == GalleryViewMode.ImageOnSide)? pictureSize: 0;
                    // The base x skips the icons on the first line in right-to-left mode. In
                    // left-to-right mode it skips a side picture.
                    xPoint = leftPadding +
                        (Translate.RTL ?
                        ((currentLine == 1) ? iconsSize : 0) :
                        ((gallery && (GalleryImageState == GalleryViewMode.ImageOnSide)) ? pictureSize : 0));
                    var maxWidth = CellWidth - ((gallery && (GalleryImageState == GalleryViewMode.ImageOnSide)) ? pictureSize : 0) -
                        ((currentLine == 1) ? iconsSize : 0);
                    // The full width is shared among the cells of the same row. A result of 0 or
                    // less means the row cannot fit at all.
                    maxWidth = calculatePageCellWidth(currIndex, isSameLine, maxWidth);
                    cellWidthForLayout[currIndex] = maxWidth;
                    // The line-break counter is reset before each new line-break search started
                    // from the main layout.
                    if (maxWidth <= 0)
                    {
                        if (isMain)
                        {
                            lineBreakCalls = 0;
                            lineBreak(currentLine, currIndex, iconsSize, pictureSize, null);
                        }

                        return currIndex;
                    }

                    // The main pass reads flags from the fields, while trial passes read them from
                    // the isSameLine array.
                    var nextCellInSameLine = isMain ? nextCatalogFieldInSameLine(record.CatalogEditFields, currIndex) : nextCatalogFieldInSameLine(isSameLine, currIndex);
                    bool cellInSameLine = CanContinueLineBreak && (isMain ? record.CatalogEditFields[currIndex].SameCatalogLine : isSameLine[currIndex]);
                    // cellSameLineYPointDiff holds the total width of the earlier cells in this
                    // row. Left-to-right cells move right by that amount, and right-to-left cells
                    // are placed from the right edge leftwards. Example with widths 100 and 120:
                    // the second cell starts 100 after the first in left-to-right mode.
                    xPoint += cellInSameLine ?
                        (Translate.RTL ? (CellWidth - pictureOffset - maxWidth - cellSameLineYPointDiff) : cellSameLineYPointDiff) :
                        ((nextCellInSameLine && Translate.RTL) ? (CellWidth - pictureOffset - maxWidth) : 0);
                    // The offset keeps growing while the row continues and resets to 0 after the
                    // row's last cell.
                    cellSameLineYPointDiff = nextCellInSameLine ? cellSameLineYPointDiff + maxWidth : 0;

                    if (pageView.BindingContext != record.CatalogEditFields[currIndex])
                        pageView.BindingContext = record.CatalogEditFields[currIndex];
                    // swipeDeltaX moves the cell with the row while it is swiped.
                    var bounds = new Rectangle(swipeDeltaX + xPoint, yPoint, maxWidth, height);
                    CustomLayout.SetLayoutBounds(pageView, bounds);
                    if (!pageView.IsEditMode)
                        pageView.IsEditMode = true;
                    pageView.updateVisibility(record.CatalogEditFields[currIndex], true);

                    // With stored layouts the view only applies its cached inner rectangles.
                    // Otherwise it lays itself out and returns them.
                    if (isMain && fastLayouts)
                    {
                        (child as PageCellView)?.FastLayout(getPageFastLayoutRectangle(currIndex), maxWidth, height, true);
                    }
                    else
                    {
                        // A null result means the content does not fit in maxWidth. In that case
                        // line breaking starts, and drawing is held back until reset.
                        var pageRect = pageView.LayoutPageCell(maxWidth, height, anyCellInSameLine, true);
                        if (pageRect == null)
                        {
                            if (isMain)
                            {
                                lineBreakCalls = 0;
                                lineBreak(currentLine, currIndex, iconsSize, pictureSize, null);
                                DoNotDrawCellUntilReset = true;
                            }

                            return currIndex;
                        }

                        // canContinueLayout keeps only the result of the last cell that was
                        // stored.
                        canContinueLayout = addFastLayouts(currIndex, bounds, pageRect);
                    }
                    // y only advances after a row's last cell, so all cells in a row share one
                    // top.
                    if (!nextCellInSameLine)
                        yPoint += height;
                    currIndex++;
                }
            }
            
            // After all fields are placed, the list is marked as having fast layouts and is
            // rebuilt so every row can reuse them. For the main pass with shared rows, this needs
            // the last rectangles to have been stored.
            if (((!isMain || !anyCellInSameLine) || canContinueLayout) && currIndex >= record.CatalogEditFields.Count)
            {
                mainList.HasFastLayouts = true;
                rebuildList();
            }

            return -1;
        }
        #endregion
        #region LineBreaks

        private void makeEntriesVisible(bool visible)
        {
            var layout = base.View as CustomLayout;
            if (layout == null)
                return;

            foreach (var child in layout.Children.Where(r => r is PageCellView))
                if (child.IsVisible != visible)
                    child.IsVisible = visible;
        }

        /// <summary>
        /// Stores the cell's outer rectangle and its inner page rectangles under the field index in
        /// the parent list. An empty inner list is stored as null. Returns false when the index or
        /// the caches are missing.
        /// </summary>
        private bool addFastLayouts(int currentEditLine, Rectangle rect, List<Rectangle> layouts)
        {
            var list = mainList;
            if (currentEditLine < 0 || layouts == null || list?.listCellLayouts == null || list?.pageCellLayouts == null)
                return false;

            list.listCellLayouts[currentEditLine] = rect;
            list.pageCellLayouts[currentEditLine] =
                layouts.Any() ? layouts : null;

            return true;
        }

        /// <summary>
        /// Limits the recursion of lineBreak. Once the limit is reached, cells stop being treated
        /// as sharing a row.
        /// </summary>
        public bool CanContinueLineBreak { get => lineBreakCalls < maxRecursionCalls; }

        /// <summary>
        /// Searches for a row split of the group that holds the failing cell. It lays out each
        /// trial and, on success, adds height to the row. Then it lays out all cells again and
        /// recurses if another cell fails.
        /// </summary>
        private void lineBreak(int catalogStartLine, int currentEditLine, double iconsSize, double pictureSize, bool[] originOrder)
        {
            lineBreakCalls++;

            if (originOrder == null)
                originOrder = copyFields((BindingContext as ListRecord)?.CatalogEditFields);

            bool[] isSameLine = null;
            // cellsInSameLine is the number of groups the row is cut into. It starts at 2 while
            // recursion is allowed. After the limit it becomes one more than the number of
            // same-line flags.
            int cellsInSameLine = CanContinueLineBreak ? 2 : (1 + originOrder.Skip(1).Count(v => v));
            // The start and length of the row group that contains the failing cell.
            int lineStart = findLineStart(originOrder, currentEditLine);
            int lineSize = calculateLineSize(originOrder, lineStart);

            for (int edit = lineStart; edit < lineStart + lineSize; edit++)
            {
                isSameLine = CanContinueLineBreak ? copyFromOrigin(originOrder) : new bool[originOrder.Length];
                for (int sameLine = 1; sameLine < cellsInSameLine; sameLine++)
                {
                    // itemsPerLine is the ceiling of lineSize / cellsInSameLine. Example:
                    // lineStart 2, lineSize 5 and 2 groups give 3, so field 5 starts a new row,
                    // giving rows 2–4 and 5–6. With 3 groups the cuts fall at fields 4 and 6.
                    int itemsPerLine = (lineSize / cellsInSameLine) + ((lineSize % cellsInSameLine) > 0 ? 1 : 0);

                    // Clearing a flag here makes that field begin a new row.
                    int index = lineStart + ((sameLine - 1) * itemsPerLine) + itemsPerLine;

                    if (index < isSameLine.Length)
                        isSameLine[index] = false;
                }

                // A failed trial adds one more group. The count limits the trial to the cells up
                // to the end of this row group.
                if (layoutPageCells(catalogStartLine, iconsSize, pictureSize, false, isSameLine, lineStart + lineSize) != -1)
                    cellsInSameLine++;
                else
                {
                    originOrder = isSameLine;
                    if (!(mainList is CatalogListView clv))
                        break;
                    // The added height is one cell height, or two for editable fields, for each
                    // extra row. It is added to the custom row height, or to the base cell height
                    // if no custom height is set yet.
                    double addHeight = ((cellsInSameLine - 1) * CatalogListView.PageCellHeight) * (((BindingContext as ListRecord).CatalogEditFields[currentEditLine].FieldFormat == PageFieldFormats.PageCellNotEdit) ? 1 : 2);
                    double newHeight = (clv.CustomRowCellHeight <= 0) ?
                        clv.CellHeight + addHeight :
                        clv.CustomRowCellHeight + addHeight;
                    // Carousel rows keep their height.
                    if (clv.IsCarouselMode)
                        break;
                    clv.CustomRowCellHeight = (int)Math.Ceiling(newHeight);
                    break;
                }
            }

            // A full layout with the accepted order. If a cell still fails, recursion continues
            // with the last trial array.
            currentEditLine = layoutPageCells(catalogStartLine, iconsSize, pictureSize, false, originOrder, -1);
            if (currentEditLine != -1)
                lineBreak(catalogStartLine, currentEditLine, iconsSize, pictureSize, isSameLine);
        }

        private bool[] copyFromOrigin(bool[] isSameLine)
        {
            if (isSameLine == null)
                return new bool[0];

            var ret = new bool[isSameLine.Count()];
            for (int i = 0; i < isSameLine.Count(); i++)
                ret[i] = isSameLine[i];

            return ret;
        }
        /// <summary>
        /// Counts lineStart plus the fields right after it that are flagged as the same line.
        /// Example: flags F,T,F,T,T,F with lineStart 2 give 3. Out-of-range input gives 0.
        /// </summary>
        private int calculateLineSize(bool[] isSameLine, int lineStart)
        {
            if (isSameLine == null || lineStart < 0 || lineStart >= isSameLine.Count())
                 return 0;

            int counter = 1;
            for (int i = (lineStart + 1); i < (isSameLine.Count() - 1) ; i++)
            {
                if (!isSameLine[i])
                    break;
                counter++;
            }
            return counter;

        }

        /// <summary>
        /// Returns the last index at or before currentEditLine whose flag is false, or 0 if there
        /// is none. Example: flags F,T,F,T,T,F with currentEditLine 4 give 2. Out-of-range input
        /// gives -1.
        /// </summary>
        private int findLineStart(bool[] isSameLine, int currentEditLine)
        {
            if (isSameLine == null || currentEditLine < 0 || currentEditLine >= isSameLine.Count())
                return -1;

            int ret = 0;
            for (int i = 1; i < (isSameLine.Count() - 1) && i <= currentEditLine; i++)
            {
                if (!isSameLine[i])
                    ret = i;
            }

            return ret;
        }

        /// <summary>
        /// Asks the view model for a quick rebuild and then sets RedrawCells on the parent list
        /// view. On UWP everything runs on the main thread after a 200 ms delay.
        /// </summary>
        private void rebuildList()
        {
            if (Device.RuntimePlatform == Device.UWP)
                Device.BeginInvokeOnMainThread(async () =>
               {
                   await Task.Delay(200);
                   (mainList?.BindingContext as RecordListViewModel)?.QuickRebuild();
                   if (parentList is RecordListListView rlv)
                       rlv.RedrawCells = true;
               });
            else
                Task.Run(async () =>
                 {
                     (mainList?.BindingContext as RecordListViewModel)?.QuickRebuild();
                     // On other platforms the rebuild runs on a background task. The redraw flag
                     // is then set on the main thread after 200 ms.
                     await Task.Delay(200);
                     Device.BeginInvokeOnMainThread(async () =>
                     {
                         if (parentList is RecordListListView rlv)
                         {
                             rlv.RedrawCells = true;
                             var list = rlv.ParentList;
                             CatalogListView catList = list as CatalogListView;
                             // Carousel lists wait another 200 ms and then scroll back to the
                             // start.
                             if (catList != null && catList.IsCarouselMode)
                             {
                                 await Task.Delay(200);
                                 catList.ScrollToStartPosition(true);
                             }
                         }
                     });
                 });
        }
        /// <summary>
        /// Reads the SameCatalogLine flag of each field into a new array. A null list gives an
        /// empty array.
        /// </summary>
        private bool[] copyFields(List<PageField> fields)
        {
            if (fields == null)
                return new bool[0];

            var ret = new bool[fields.Count()];
            for (int i = 0; i < fields.Count; i++)
                ret[i] = fields[i].SameCatalogLine;

            return ret;
        }
        /// <summary>
        /// Lays out every page cell from the stored rectangles without measuring. The stored inner
        /// layout is applied with the given width and height.
        /// </summary>
        private void fastPageCellsLayout(double width, double height, int currentLine, bool isGallery, double pictureSize)
        {
            var layout = base.View as CustomLayout;
            var record = BindingContext as ListRecord;
            int currIndex = 0;
            double lastY = 0;
            double iconLine = listCellViewLineHeightSize;
            bool carousel = IsCarouselMode;
            // Carousel rows get a y offset below the header lines, and each new stored y adds a
            // row height. Other rows use the stored y as it is.
            var yPoint = (carousel) ? BorderWidth * 2 + ((currentLine > 0) ? (currentLine - 1) : 0) * iconLine + listCellViewFirstLineHeightSize +
                
                (isGallery && (GalleryImageState == GalleryViewMode.ImageUp) ? pictureSize : 0) : 0;
            foreach (var child in layout.Children.Where(r => r is PageCellView))
            {
                if (!(child).IsVisible)
                    (child).IsVisible = true;

                if (!(child as PageCellView).IsEditMode)
                    (child as PageCellView).IsEditMode = true;

                if ((child as PageCellView).FontSize != (int)listCellViewFontSize)
                    (child as PageCellView).FontSize = (int)listCellViewFontSize;

                var rect = getCellFastLayoutRectangle(currIndex);
                if (carousel && lastY != rect.Y)
                {
                    yPoint += rect.Height;
                    lastY = rect.Y;
                }
                // The stored x is shifted by the current swipe offset.
                rect = new Rectangle(swipeDeltaX + rect.X, carousel ? yPoint : rect.Y, rect.Width, rect.Height);
                CustomLayout.SetLayoutBounds(child, rect);
                if ((child as PageCellView).BindingContext != record.CatalogEditFields[currIndex])
                    (child as PageCellView).BindingContext = record.CatalogEditFields[currIndex];

                (child as PageCellView).updateVisibility(record.CatalogEditFields[currIndex], true);
                (child as PageCellView)?.FastLayout(getPageFastLayoutRectangle(currIndex), width, height, true);
                currIndex++;
            }
        }

        internal RecordListView mainList => (parentList as RecordListListView)?.ParentList;
        /// <summary>
        /// Returns Rectangle.Zero when no rectangle is stored for index i.
        /// </summary>
        private Rectangle getCellFastLayoutRectangle(int i)
        {
            if (mainList?.listCellLayouts == null || !mainList.listCellLayouts.ContainsKey(i))
                return Rectangle.Zero;

            return mainList.listCellLayouts[i];
        }
        /// <summary>
        /// Returns null when no inner rectangles are stored for index i.
        /// </summary>
        private List<Rectangle> getPageFastLayoutRectangle(int i)
        {
            if (mainList?.pageCellLayouts == null || !mainList.pageCellLayouts.ContainsKey(i))
                return null;

            return mainList.pageCellLayouts[i];
        }

        /// <summary>
        /// True when the field after line exists and is flagged to share its row.
        /// </summary>
        private bool nextCatalogFieldInSameLine(List<PageField> catalogEditFields, int line)
        {
            line += 1;
            return (catalogEditFields != null) && (catalogEditFields.Count > (line)) && (catalogEditFields[line].SameCatalogLine);
        }
        private bool nextCatalogFieldInSameLine(bool[] catalogEditFields, int line)
        {
            line += 1;
            return (catalogEditFields != null) && (catalogEditFields.Count() > (line)) && (catalogEditFields[line]);
        }

        private int calculateSameLineCatalogFields(List<PageField> catalogEditFields, int line)
        {
            int ret = 1;
            if (catalogEditFields != null)
                for (int i = 0; i < catalogEditFields.Count; i++)
                    if (catalogEditFields[i].SameCatalogLine && i > 0)
                        ret++;
                    else
                    {
                        if (i > line)
                            break;
                        ret = 1;
                    }

            return ret;

        }
        private int calculateSameLineCatalogFields(bool[] isSameLine, int line)
        {
            int ret = 1;
            if (isSameLine != null)
                for (int i = 0; i < isSameLine.Count(); i++)
                    if (isSameLine[i] && i > 0)
                        ret++;
                    else
                    {
                        if (i > line)
                            break;
                        ret = 1;
                    }

            return ret;

        }
        /// <summary>
        /// Splits maxWidth among the cells of a row. Each cell gets its minimum width plus a share
        /// of the spare width in proportion to its desired width. Returns -1 for bad input, for a
        /// row with no desired width, or when the minimum widths do not fit.
        /// </summary>
        private double calculatePageCellWidth(int currentEditLine, bool[] isSameLine, double maxWidth)
        {
            if (currentEditLine < 0 || isSameLine == null || maxWidth == 0 || cellMinSizes == null || cellDesiredSizes == null)
                return -1;

            // A cell that is alone in its row takes the whole width.
            if (isSameLine == null || calculateSameLineCatalogFields(isSameLine, currentEditLine) == 1)
                return maxWidth;

            double aggregatedMinWidth = 0;
            double aggregatedDesiredWidth = 0;
            int lastNotSameLine = 0;
            // Finds where the row containing currentEditLine starts.
            for (int i = 0; i < isSameLine.Count(); i++)
            {
                if (i > currentEditLine)
                    break;
                if (!isSameLine[i])
                    lastNotSameLine = i;
            }

            // Adds up the minimum and desired widths from the row start to the end of the row.
            for (int i = lastNotSameLine; i < isSameLine.Count(); i++)
            {
                if (!isSameLine[i] && i > currentEditLine)
                    break;
                aggregatedMinWidth += cellMinSizes[i];
                aggregatedDesiredWidth += cellDesiredSizes[i];
            }
            if (aggregatedDesiredWidth == 0)
                return -1;
            if (aggregatedMinWidth > maxWidth)
                return -1;
            var remainingWidth = maxWidth - aggregatedMinWidth;
            if (remainingWidth < 0)
                remainingWidth = 0;

            // Example: maxWidth 300, minimums 50 and 70, desired widths 100 and 200. The spare
            // width is 180, so the cells get 180·100/300+50 = 110 and 180·200/300+70 = 190, which
            // together fill the 300.
            return remainingWidth * (cellDesiredSizes[currentEditLine] / aggregatedDesiredWidth) + cellMinSizes[currentEditLine];
        }


        #endregion
        #region Picture on Catalog Mode

        /// <summary>
        /// True when there is no extension and the path cannot be parsed as an absolute URI.
        /// </summary>
        public static bool TakeFromIcons(string path, string ext)
        {
            return string.IsNullOrEmpty(ext) && !Uri.TryCreate(path, UriKind.Absolute, out Uri _);
        }
        /// <summary>
        /// In gallery mode this sizes and places the picture and loads its source. In other modes
        /// the picture is collapsed to an empty rectangle.
        /// </summary>
        private void layoutImage(ListField pictureField, double pictureSize)
        {
            var layout = base.View as CustomLayout;
            if (IsGalleryMode)
            {
                double picSize = pictureSize;
                var viewMode = GalleryImageState;
                // An image above the text is centred across the cell. A side image starts at the
                // left edge, or at the right edge in right-to-left mode.
                double widthPoint = (viewMode == GalleryViewMode.ImageUp) ? ((CellWidth - picSize) / 2) : (((pictureSize / 2) - (picSize / 2)) +
                    ((Translate.RTL) ? ((CellWidth - pictureSize)) : 0));
                // An image above the text sits half the inner padding from the top. A side image
                // is centred vertically.
                double heightPoint = (viewMode == GalleryViewMode.ImageUp) ? Theme.ListInnerPadding / 2 : (CellHeight - picSize - leftPadding) / 2;

                ListCellImage img = layout.Children.FirstOrDefault(r => r is ListCellImage) as ListCellImage;

                if (img != null)
                {
                    try
                    {
                        img.WidthRequest = img.HeightRequest = picSize;
                        CustomLayout.SetLayoutBounds(img, new Rectangle(swipeDeltaX + leftPadding + widthPoint,
                            heightPoint, img.WidthRequest, img.HeightRequest));
                        // Without a picture field the error image name is loaded.
                        string imgSrc = (pictureField != null) ? pictureField.DisplayText : ImageErrorSourceName;
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                imgSrc = await WebServiceClient.buildServerUriAsync(imgSrc);
                                string ext = WebServiceClient.getUriExtension(imgSrc);
                                // The path is resolved to a server URI on the main thread. On UWP
                                // an .svg is loaded through ImageSource.FromUri, and anything else
                                // is assigned as a string. Load errors are logged.
                                if (Device.RuntimePlatform == Device.UWP && ext?.Equals(".svg") == true)
                                    img.Source = ImageSource.FromUri(new Uri(imgSrc));
                                else
                                    img.Source = imgSrc;
                            }
                            catch (Exception ex)
                            {
                                Logger.AddErrorToLog(ex);
                            }
                        }); // Device.BeginInvokeOnMainThread(new Action(()
                    }
                    catch (Exception)
                    {
                        return;
                    }
                } // if (img != null)
                return;
            } // if (IsGalleryMode)

            ListCellImage image = layout.Children.FirstOrDefault(r => r is ListCellImage) as ListCellImage;
            if (image != null)
                CustomLayout.SetLayoutBounds(image, new Rectangle(0, 0, 0, 0));
        }

        #endregion
        #region Borders

        /// <summary>
        /// The left and right borders are vertical. For the horizontal borders, the left flag
        /// selects the upper border.
        /// </summary>
        private void drawBorders()
        {
            drawBorder(leftBorder, true, true);
            drawBorder(rightBorder, true, false);
            drawBorder(upperBorder, false, true);
            drawBorder(bottomBorder, false, false);
        }

        private void drawBorder(View v, bool vertical, bool left)
        {
            if (v == null)
                return;
            // A swipe counts as active while the row is offset, or while a swipe is under way and
            // the touch has not been released.
            bool swipe = (swipeDeltaX != 0 || (SwipeInProgress && !TouchReleased));
            if (swipe && Device.RuntimePlatform == Device.UWP && DesignModeEnabled)
                return;
            // On UWP, and during a swipe, the border is placed, coloured like the cell and added
            // to the layout. The upper border in gallery mode only does this while swiping.
            // Otherwise it is removed.
            bool invisible = Device.RuntimePlatform == Device.UWP || ((!vertical && left) ? (IsGalleryMode && swipe) : swipe);
            double padding = IsGalleryMode ? 0.5 : ListCell.Padding;
            var layout = base.View as CustomLayout;
            if (invisible)
            {
                if (vertical)
                    CustomLayout.SetLayoutBounds(v, new Rectangle(swipeDeltaX + leftPadding + (left ? 0 : CellWidth),
                    0, CellBorderWidth, CellHeight - padding));
                else
                    CustomLayout.SetLayoutBounds(v, new Rectangle(swipeDeltaX + leftPadding, left ? CellBorderWidth *
                        (Device.RuntimePlatform == Device.iOS ? 2 : 0) : CellHeight - padding, CellWidth + CellBorderWidth, CellBorderWidth));
                v.BackgroundColor = CellColor;
                if (!layout.Children.Contains(v))
                    layout.Children.Add(v);
            }
            else
            {
                if (layout.Children.Contains(v))
                    try
                    {
                        layout.Children.Remove(v);
                    }
                    catch (Exception) { }
            }
        }
        #endregion
        #region Swipe items
        /// <summary>
        /// The left panel shows only when the row is dragged right and left swipe is allowed. The
        /// right panel shows for the opposite direction.
        /// </summary>
        private void drawSwipe()
        {
            leftSwipeStackIsVisible = (swipeDeltaX > 0 && leftSwipeAvaliable);
            rightSwipeStackIsVisible = (swipeDeltaX < 0 && rightSwipeAvaliable);
            layoutSwipe(leftSwipeStack as SwipeItemStack, true);
            layoutSwipe(rightSwipeStack as SwipeItemStack, false);

        }
        /// <summary>
        /// A visible panel is sized, bound to the record's swipe items, placed under the cell and
        /// laid out for the current offset. A hidden panel is removed.
        /// </summary>
        private void layoutSwipe(SwipeItemStack swipe, bool left)
        {
            if (swipe == null || parentList == null)
                return;
            bool visible = left ? leftSwipeStackIsVisible : rightSwipeStackIsVisible;
            bool desing = DesignModeEnabled;
            var layout = base.View as CustomLayout;

            if (swipe.BackgroundColor != CellColor)
                swipe.BackgroundColor = CellColor;
            if (visible)
            {
                double normalPadding = IsGalleryMode ? 0.5 : leftPadding;
                // In design mode the panel takes the full cell height, and gallery mode leaves
                // padding at the top and bottom.
                double height;
                if (desing)
                    height = CellHeight;
                else
                    height = IsGalleryMode ? CellHeight - (normalPadding * 2) : swipeHeight;
                // A panel taller than the parent list is cut to the list height minus the toolbar.
                if (!desing && height > parentList.HeightRequest)
                    height = parentList.HeightRequest - ToolbarView.BarHeight;
                double width = left ? LeftSwipeWidth : RightSwipeWidth;
                List<object> items;
                if ((this.BindingContext as ListRecord) is ListRecord record)
                    items = left ? record.LeftSwipeItems : record.RightSwipeItems;
                else
                    items = null;

                // The items are rebound in design mode, or when no swipe is under way, or when
                // nothing is bound yet. This keeps the items steady mid-swipe.
                if (((swipe.BindingContext == null || !SwipeInProgress) || desing) &&
                    swipe.BindingContext != items)
                    swipe.BindingContext = items;
                if (!layout.Children.Contains(swipe))
                {
                    // Index 0 puts the panel behind the cell's other children. The left panel sits
                    // at the padding, and the right panel sits against the screen's right edge.
                    layout.Children.Insert(0, swipe);
                    ISystemMethods _device = DependencyService.Get<ISystemMethods>();
                    double leftSwipeWidthPoint = left ? normalPadding :
                        _device.ScreenWidth - normalPadding - RightSwipeWidth;
                    CustomLayout.SetLayoutBounds(swipe, new Rectangle(leftSwipeWidthPoint, 0, width, height));
                }
                else if (swipeRelayout)
                {
                    ISystemMethods _device = DependencyService.Get<ISystemMethods>();
                    double leftSwipeWidthPoint = left ? normalPadding :
                        _device.ScreenWidth - normalPadding - RightSwipeWidth;
                    CustomLayout.SetLayoutBounds(swipe, new Rectangle(leftSwipeWidthPoint, 0, width, height));

                }
                swipe.ReLayout(swipeDeltaX, width, height);
                // In design mode, insert boxes are added once the swipe is fully open or no longer
                // in progress.
                bool endOfSwipe = (left && swipeDeltaX == LeftSwipeWidth) || (!left && swipeDeltaX == -RightSwipeWidth);
                if ((desing && (!SwipeInProgress || endOfSwipe)))
                    layotSwipeInsertBoxes(swipe, left, width);
            }
            else
                removeSwipe(swipe, false);
        } 
        #endregion

        #endregion
    }
}
