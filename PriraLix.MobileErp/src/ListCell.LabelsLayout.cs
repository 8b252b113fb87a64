/*
 * Builds and positions the child views of a list cell for its bound record: text labels, catalog
 * page cells, the image, swipe stacks and icons. Setup happens in addItemsToCell, which grows the
 * labels, page cells and image to fit the record; drawCell then runs layoutChildren under the
 * static CustomLayout.DoNotUpdateLayout flag and forces one layout at the end. layoutChildren
 * sizes the image, then layoutLabels pairs labels with ordered fields and positions them by line
 * and column, with adjustments for gallery, carousel, design mode, RTL and swipe offset. The swipe
 * stacks are static and shared by every cell, and field lists are cached per cell. The
 * updateLabelsWidth flag is set by ResetSizes and cleared once a layoutChildren pass has
 * recomputed the widths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PriraLix.MobileErp.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriraLix.MobileErp
{
    public partial class ListCell : ViewCell, IResizableCell, IDisposable
    {
        #region Functions

        #region Design Mode
        private void recalculateNonImageSpace(List<ListField> fields)
        {
            if (!IsCarouselMode)
            {
                return;
            }

            double calc = 0.0;
            foreach (var fl in
                                    fields.DistinctBy(c => c.Line))
            {
                calc += listCellPageViewLineHeightSize();
            }
            // Adds a row's Height only when its Y differs from the previous row's Y, in
            // enumeration order. Rows with Y 0, 0, 20 and height 20 therefore add 40, not 60.
            if (mainList?.HasFastLayouts == true)
            {
                double _line = -1;
                foreach (var rec in mainList.listCellLayouts.Values)
                {
                    if (_line != rec.Y)
                    {
                        calc += rec.Height;
                        _line = rec.Y;
                    }
                }
            }
            else
            {
                var catalogEdits = (BindingContext as ListRecord)?.CatalogEditFields;
                if (catalogEdits?.Count > 0)
                {
                    // Counts fields flagged SameCatalogLine and adds one when the first field is
                    // not flagged. For example, flags false, true, true give 2 + 1 = 3 lines, each
                    // one normal line height.
                    var calcCatalogLines = catalogEdits.Count(f => f.SameCatalogLine);
                    if (!catalogEdits.FirstOrDefault().SameCatalogLine)
                    {
                        calcCatalogLines++;
                    }

                    calc += calcCatalogLines * listCellViewLineHeightSize;
                }
            }

            nonImageCellSpace = calc;
        }

        #endregion

        #region Resize
        /// <summary>
        /// this method will recalculate size of cell and labels
        /// </summary>
        public void ResetSizes()
        {
            // The value -1 and null are the cleared states of the cached width and size values.
            // updateLabelsWidth is set only off Android; layoutLabels recomputes label widths only
            // while it is set.
            _cellWidth = -1;
            _leftSwipeWidth = -1;
            _rightSwipeWidth = -1;

            cellMinSizes = cellDesiredSizes = cellWidthForLayout = null;
            if (Device.RuntimePlatform != Device.Android)
            {
                updateLabelsWidth = true;
            }
        }

        #endregion

        #region Swipe Items
        /// <summary>
        /// Static, so a single pair of swipe stacks is shared by all cells. CreateSwipeViews builds
        /// each one only if it is missing. DisposeSwipeViews keeps both instances and only clears
        /// their binding contexts, and only when both exist.
        /// </summary>
        private static ItemStack leftSwipeStack { get; set; }
        private static ItemStack rightSwipeStack { get; set; }
        private static bool leftSwipeStackIsVisible { get; set; }
        private static bool rightSwipeStackIsVisible { get; set; }

        public static void CreateSwipeViews()
        {
            if (leftSwipeStack == null)
            {
                leftSwipeStack = createSwipeStack(true);
            }
            if (rightSwipeStack == null)
            {
                rightSwipeStack = createSwipeStack(false);
            }
        }

        public static void DisposeSwipeViews()
        {
            if (leftSwipeStack != null && rightSwipeStack != null)
            {
                leftSwipeStack.BindingContext = rightSwipeStack.BindingContext = null;
            }
        }
        #endregion

        /// <summary>
        /// The width and height arguments are not read. The method clears the cached sizes and
        /// redraws at once, except on Android outside carousel mode, where no immediate redraw
        /// happens.
        /// </summary>
        public void ResizeCell(double width, double height)
        {
            ResetSizes();
            if (Device.RuntimePlatform != Device.Android || IsCarouselMode)
            {
                drawCell();
            }
        }
        /// <summary>
        /// Only flags each label to rebuild its formatted text; positions and sizes are left
        /// unchanged.
        /// </summary>
        public void RedrawLabels()
        {
            if (View is CustomLayout layout && layout.Children != null)
            {
                foreach (var el in layout.Children.Where(r => r is ListCellLabel))
                {
                    ((ListCellLabel)el).ForceFormattedUpdate = true;
                }
            }
        }

        /// <summary>
        /// Order matters: labels first, then page cells, then the image. Existing page cells and
        /// the image are reused, and children are only appended, never removed. The image tap
        /// command parameter is refreshed so a reused cell passes its current record.
        /// </summary>
        private void addItemsToCell()
        {
            var obj = BindingContext as ListRecord;
            var layout = View as CustomLayout;

            if (layout == null || obj == null)
            {
                return;
            }

            addLabels(obj);

            // New page cells start at the count already present. With 2 existing and 5 catalog
            // edit fields, indices 2, 3 and 4 are added.
            int cutomPagesCount = layout.Children.Count(c => c is PageCellView);
            int pagesCount = (obj.CatalogEditFields == null ? 0 : obj.CatalogEditFields.Count);

            for (int i = cutomPagesCount; i < pagesCount; i++)
            {
                layout.Children.Add(new PageCellView((parentList as RecordListListView)?.ParentList, obj.CatalogEditFields[i], true, true));
            }

            var img = layout.Children.FirstOrDefault(c => c is ListCellImage);

            if (img == null)
            {
                img = createCellImage();
                layout.Children.Add(img);
            }

            if (imgTapGesture != null)
            {
                imgTapGesture.CommandParameter = BindingContext;
            }
        }

        #region Design Mode Controls
        /// <summary>
        /// These design controls belong to the parent list and are shared by its cells. They are
        /// null when parentList is not a RecordListListView.
        /// </summary>
        private DesignLabelsScroll designLabelsScroll => (parentList as RecordListListView)?.ParentList?.designLabelsScroll;
        private DesignCommandsScroll designCommandsScroll => (parentList as RecordListListView)?.ParentList?.designCommandsScroll;

        private BoxView designCellBorderLeft => (parentList as RecordListListView)?.ParentList?.designCellBorderLeft;
        private BoxView designCellBorderRight => (parentList as RecordListListView)?.ParentList?.designCellBorderRight;
        private BoxView designCellBorderBottom => (parentList as RecordListListView)?.ParentList?.designCellBorderBottom;
        #endregion

        /// <summary>
        /// Only grows the label count to the field count; surplus labels are later hidden by
        /// layoutLabels. labels is a deferred query, so each Count() call re-reads the current
        /// children.
        /// </summary>
        private void addLabels(ListRecord rec)
        {
            var layout = View as CustomLayout;
            if (layout == null || rec == null)
            {
                return;
            }
            var labels = layout.Children.Where(ch => ch is ListCellLabel);

            if (DesignModeEnabled)
            {
                foreach (var la in labels)
                {
                    // Gestures are removed before they are added, so a label that gets them back
                    // ends up with one set rather than duplicates.
                    if (la is ListCellLabel && la.GestureRecognizers.Count == 0)
                    {
                        ((ListCellLabel)la).AddRemoveGestures(add: false);
                        ((ListCellLabel)la).AddRemoveGestures(add: true);
                    }
                }
            }

            var fields = getRecordFields(rec);
            // Negative when there are more labels than fields; the loop below then adds nothing.
            int labelToAdd = fields.Count - labels.Count();
            var any = App.IsDesignApp && DesignModeEnabled;
            var addTapRecognizer = any && !disbableDesign;
            // With no fields and no labels, one empty label is still added, so the cell always has
            // at least one label.
            if (labelToAdd <= 0 && labels.Count() <= 0)
            {
                ListCellLabel el = new ListCellLabel()
                {
                    BindingContext = null
                };

                if (addTapRecognizer)
                {
                    el.AddRemoveGestures(add: true);
                }


                layout.Children.Add(el);
            }
            for (int i = 0; i < labelToAdd; i++)
            {
                ListCellLabel el = new ListCellLabel()
                {
                    BindingContext = null
                };

                if (addTapRecognizer)
                {
                    el.AddRemoveGestures(add: true);
                }

                layout.Children.Add(el);
            }
            // In the design app with design mode on, the design labels scroll gets labels for the
            // same record.
            if (any)
            {
                designLabelsScroll.AddContentLabels(rec, labelToAdd, addTapRecognizer);
            }
        }
        /// <summary>
        /// Returns null for a null record. In design mode with a RecordListViewModel it returns
        /// either a filtered, sorted list (when fromLayout is set) or the raw ListFields. Otherwise
        /// it maps the parent's gallery or line column indexes to fields and caches the result.
        /// Once a cache is set, it is returned without reading rec again.
        /// </summary>
        private List<ListField> getRecordFields(ListRecord rec, bool fromLayout = false, bool toShow = true)
        {
            if (rec == null)
            {
                return null;
            }

            var model = getBindingContext;
            if (DesignModeEnabled && model is RecordListViewModel)
            {
                if (fromLayout && fromLayout)
                {
                    ((RecordListViewModel)model).DesignResortAfterChange = false;
                }
                if (fromLayout)
                {
                    // Shown fields come first, then fields are ordered by line, column and order
                    // in line. When toShow is false, fields visible in design mode are picked;
                    // layoutLabels passes !designLabels here.
                    return ((toShow ? rec.ListFields.Where(f => f.ToShow) : rec.ListFields.Where(f => f.ToShowInDesignMode))
                            .OrderByDescending(f => f.ToShow).ThenBy(f => f.Line).ThenBy(f => f.ColumnNumber).ThenBy(f => f.OrderInLine)).ToList();
                }
                return rec.ListFields;
            }
            if ((((parentList)?.BindingContext as RecordListViewModel)?.IsGalleryMode) == true)
            {
                return _getGalleryRecordFields ?? (_getGalleryRecordFields = rec.Parent?.galleryColIndexes?.Select(i => rec.ListFields[i]).ToList());
            }
            return _getRecordFields ?? (_getRecordFields = rec.Parent?.lineColIndexes?.Select(i => rec.ListFields[i]).ToList());
        }
        private TapGestureRecognizer imgTapGesture { get; set; }
        private ListCellImage createCellImage()
        {
            var img = new ListCellImage();
            addTapGesture(img);

            return img;
        }
        /// <summary>
        /// No gesture is added when the binding context is not a ListRecord or the list type is
        /// Calculator. The one recognizer is kept in imgTapGesture so addItemsToCell can update its
        /// parameter.
        /// </summary>
        private void addTapGesture(ListCellImage img)
        {
            if (!(BindingContext is ListRecord rec) || rec.Parent.ListType == ListType.Calculator)
            {
                return;
            }

            imgTapGesture = new TapGestureRecognizer()
            {
                Command = new Xamarin.Forms.Command(async (r) => await ExecuteImageTap(r as ListRecord))
            };

            img.GestureRecognizers.Add(imgTapGesture);

        }

        /// <summary>
        /// Taps on Calculator and NonSource lists always go to tappedFunc. Other lists first try
        /// executeCatalogTap and stop if it returns true. After that, a record with a picture opens
        /// an image popup and one without falls back to tappedFunc.
        /// </summary>
        public async Task ExecuteImageTap(ListRecord r)
        {
            var lr = r;
            var lf = lr?.Picture;
            var isRegularTap = lr?.Parent != null && (lr.Parent.ListType == ListType.Calculator || lr.Parent.ListType == ListType.NonSource);

            if (!isRegularTap && await executeCatalogTap())
            {
                return;
            }

            if (lf == null || isRegularTap)
            {
                tappedFunc();
            }
            else
            {
                await new PopupImageModel(lr?.Description, lf.DisplayText).Present();
            }
        }
        private bool isCatalog => (((parentList)?.BindingContext as RecordListViewModel) is CatalogListViewModel);
        /// <summary>
        /// Does nothing without a CustomLayout, a bound record, or while DoNotDrawCellUntilReset is
        /// set. The static DoNotUpdateLayout flag is held while children are positioned and
        /// released before forceToDraw runs a single layout. drawingCellColor holds CellColor only
        /// for the length of the draw.
        /// </summary>
        private void drawCell()
        {
            var obj = BindingContext as ListRecord;

            if (!(View is CustomLayout) || obj == null || DoNotDrawCellUntilReset)
            {
                return;
            }

            CustomLayout.DoNotUpdateLayout = true;

            drawingCellColor = null; drawingCellColor = CellColor;

            resetPaddingSize();
            layoutChildren();
            drawBorders();
            drawSwipe();
            CustomLayout.DoNotUpdateLayout = false;
            forceToDraw();
            drawingCellColor = null;
        }

        private void resetPaddingSize()
        {
            ResetPaddingSize(IsGalleryMode);
        }
        /// <summary>
        /// Sets the static border width and padding to -1 for every cell; isGallery is not read.
        /// </summary>
        public static void ResetPaddingSize(bool isGallery)
        {
            borderWidth = padding = -1;
        }

        /// <summary>
        /// When the layout width differs from the screen width, the layout is placed at full screen
        /// width and CellHeight; otherwise it is only forced to relayout. Then the visible swipe
        /// stack (left checked first) and any cell icons are relaid out.
        /// </summary>
        private void forceToDraw()
        {
            var layout = View as CustomLayout;

            if (layout == null)
            {
                return;
            }

            var met = Xamarin.Forms.DependencyService.Get<ISystemMethods>();

            if (layout.Width != met.ScreenWidth)
            {
                layout.Layout(new Rectangle(0, 0, met.ScreenWidth, CellHeight));
            }
            else
            {
                layout?.ForceLayout();
            }
            var buttons = (leftSwipeStack != null && leftSwipeStackIsVisible) ? leftSwipeStack : (rightSwipeStack != null && rightSwipeStackIsVisible) ? rightSwipeStack : null;
            if (buttons is SwipeItemStack)
            {
                (buttons as SwipeItemStack)?.ForceLayout();
            }
            if ((cellIcons as CustomLayout)?.Children?.Count > 0)
            {
                (cellIcons as CustomLayout)?.ForceLayout();
            }
        }


        /// <summary>
        /// Dividing by cellsInRowFactor shrinks lines when several cells share a row and enlarges
        /// them in design mode, where the factor is 0.7.
        /// </summary>
        private double listCellViewFirstLineHeightSize => Theme.ListCellViewFirstLineHeightSize / cellsInRowFactor;
        private double listCellViewLineHeightSize => Theme.ListCellViewLineHeightSize / cellsInRowFactor;
        private double listCellPageViewLineHeightSize() => CatalogListView.PageCellHeight / cellsInRowFactor;
        private double cellsInRowFactor =>
            DesignModeEnabled && Device.RuntimePlatform != Device.UWP ? 0.7 : CalculateFactor(parentList?.CellsInRow ?? 1);

        /// <summary>
        /// Returns 0.7 in design mode off UWP. Otherwise the factor is 1 for up to two cells per
        /// row and 1 + 0.2 × cells / 3 above that, so 3 cells give 1.2 and 6 cells give 1.4.
        /// </summary>
        public static double CalculateFactor(int cells)
        {
            if ((App.INSTANCE?.CurrentViewModel as RecordListViewModel) is RecordListViewModel model && model.DesignModeEnabled && Device.RuntimePlatform != Device.UWP)
            {
                return 0.7;
            }


            return 1 + (cells > 2 ? 0.2 * (cells / 3.0) : 0);
        }
        /// <summary>
        /// The image size is clamped to the cell width minus two paddings and two borders, and with
        /// ImageOnSide to half the width. For example, width 300, image 200, padding 10 and border
        /// 1 give 150 − 20 − 2 = 128. Labels are laid out first; in design mode with no swipe, a
        /// second pass fills the design scroll. updateLabelsWidth is cleared only after both
        /// passes, and page cells are placed below the last label line.
        /// </summary>
        private void layoutChildren()
        {
            var obj = BindingContext as ListRecord;
            var layout = View as CustomLayout;
            if (obj == null || layout == null)
            {
                return;
            }

            var gal = IsGalleryMode;
            var size = ImageSize;
            if (size > CellWidth)
            {
                size = CellWidth - leftPadding * 2 - BorderWidth * 2;
            }
            if (GalleryImageState == GalleryViewMode.ImageOnSide && size > CellWidth * 0.5)
            {
                size = CellWidth * 0.5 - leftPadding * 2 - BorderWidth * 2;
            }
            // In carousel mode, when the image plus non-image space plus three paddings would
            // exceed CellHeight, the size comes from the fast layouts if both layout sets exist.
            // Otherwise it is whatever height remains, and the fast layouts are reset.
            if (IsCarouselMode && nonImageCellSpace > 0 && size + nonImageCellSpace + leftPadding * 3 > CellHeight)
            {
                if (mainList.listCellLayouts.Count > 0 && mainList.pageCellLayouts.Count > 0)
                {
                    size = mainList.listCellLayouts.Values.Max(r => r.Y) + listCellViewLineHeightSize + mainList.pageCellLayouts.Values.Max(l => l.Max(r => r.Y));
                }
                else
                {
                    size = CellHeight - nonImageCellSpace - leftPadding * 3;
                    mainList.ResetFastLayouts();
                }
            }
            resetPaddingSize();
            hasError = obj.HasError;
            layoutSwipeBackground();
            layoutCellIcons(gal ? size : 0);

            var iconWidth = obj.HasIcons && cellIcons != null ? cellIcons.WidthRequest : 0;

            layoutImage((obj).Picture, size);
            int lastLine = layoutLabels(size);
            if (DesignModeEnabled && SwipeState == SwipeState.None && !SwipeInProgress)
            {
                updateDesignScroll();
                updateDesignLayouts();
                layoutLabels(size, true);
            }
            updateLabelsWidth = false;
            layoutPageCells(lastLine, iconWidth, gal ? size : 0, true, null, -1);
            updateDesignBoxViews();
        }
        /// <summary>
        /// The background is shown only while there is a nonzero swipe offset and a swipe is in
        /// progress or settled open. It moves with swipeDeltaX, and visibility is written only when
        /// it changes.
        /// </summary>
        private void layoutSwipeBackground()
        {
            var hasSwipe = (swipeDeltaX != 0) && (SwipeInProgress || SwipeState != SwipeState.None);

            if (swipeBackground == null)
            {
                return;
            }

            if (hasSwipe)
            {
                CustomLayout.SetLayoutBounds(swipeBackground, new Rectangle(swipeDeltaX + leftPadding, 0, CellWidth, CellHeight - leftPadding + BorderWidth));
            }

            if (swipeBackground.IsVisible != hasSwipe)
            {
                swipeBackground.IsVisible = hasSwipe;
            }
        }

        private int layoutLabels(double pictureSize, bool designLabels = false)
        {
            int line = 1;
            int lin = line;
            var any = DesignModeEnabled;
            var obj = BindingContext as ListRecord;
            var layout = designLabels ? designLabelsScroll?.Content as CustomLayout : View as CustomLayout;
            if (obj == null || layout == null)
            {
                return lin;
            }

            var gal = IsGalleryMode;
            var galIS = GalleryImageState;
            double galleryModeVerticalLayoutShift = 0;
            // With ImageUp the image sits above the text, so labels move down by the picture size
            // and get no horizontal picture offset.
            if (gal && galIS == GalleryViewMode.ImageUp)
            {
                galleryModeVerticalLayoutShift = pictureSize;
                pictureSize = 0;
            }

            double firstLineHeight = listCellViewFirstLineHeightSize;
            double lineHeight = listCellViewLineHeightSize;
            var iconMenuWidth = obj.HasItemMenu ? firstLineHeight : 0;
            var iconWidth = obj.HasIcons && cellIcons != null;
            // Icon width counts as a first-line shift only outside gallery mode; in gallery mode
            // it is reserved as iconImgWidth instead.
            var canChangeProtocol = !gal && iconWidth ? cellIcons.WidthRequest : 0;
            var iconImgWidth = (gal && iconWidth) ? cellIcons.WidthRequest : 0;
            int maxLine = 2;

            int counter = 0;

            var orderedFields = getRecordFields(obj, true, !designLabels);
            if (orderedFields == null || orderedFields.Count <= 0)
            {
                Logger.AddMessageToLog("ListCell layoutChildren, getRecorFields returned empty list");
                return lin;
            }
            int prevLine = -1;
            int currentLine = 1;
            int currentCol = 1;
            int lastLineOrderInLine = orderedFields.Last()?.Line ?? -1;
            double nextXPoint = resetDesignNextXPoint();

            var firstFieldInList = any ? orderedFields.LastOrDefault(f => f.ToShow && f.Line == 1) : null;
            if (any && firstFieldInList == null)
            {
                if (orderedFields.Any(f => f.ToShow))
                {
                    var firstLineNum = orderedFields.Where(f => f.ToShow).Min(f => f.Line);
                    firstFieldInList = any ? orderedFields.LastOrDefault(f => f.ToShow && f.Line == firstLineNum) : null;
                }
            }
            var toAddLineHeight = designLabels && getBindingContext is CatalogListViewModel ? designCountCatalogLines() : 0;
            foreach (var el in layout.Children.Where(r => r is ListCellLabel).Cast<ListCellLabel>())
            {
                ListField lf = null;
                if (counter >= orderedFields.Count)
                {
                    el.IsVisible = false;
                    continue;
                }
                if (!el.IsVisible)
                {
                    el.IsVisible = true;
                }
                lf = orderedFields[counter];
                // Value-column fields of Html or URL type are not drawn as text; the label's
                // context is cleared and the field is consumed.
                if (lf == null || (lf.ColumnToShowValue && (lf.Type == ColType.Html || lf.IsUrl)))
                {
                    el.BindingContext = null;
                    counter++;
                    continue;
                }
                if (!(lf.ToShow || designLabels))
                {
                    continue;
                }
                // Fields hidden from the list (design scroll only) are placed one line below the
                // current one.
                currentLine = lf.ToShow ? lf.Line : line + 1;
                if (prevLine > 0 && prevLine < currentLine)
                {
                    nextXPoint = resetDesignNextXPoint();
                    line++;
                }
                else if (designLabels && !lf.ToShow && line < prevLine)
                {
                    line = prevLine;
                }

                if (lf.ToShow)
                {
                    lin = line;
                }
                prevLine = currentLine;


                currentCol = lf.ColumnNumber;
                // Gallery mode always makes a field alone. Outside design mode, a field is alone
                // when no field on its line has a different column. In design mode, it is alone
                // when no other field shares its line.
                var alone = !lf.ToShow || (any ? (!orderedFields.Any(x => x != lf && x.Line == currentLine)) | gal : (!orderedFields.Any(x => x.Line == currentLine && !(x.ColumnNumber == currentCol)) || (currentLine > 1 & gal))) | gal;
                el.AloneInLine = alone && (currentLine != 1);
                var bgColor = !lf.ToShow ? BaseViewModel.DesignDisabledColor : (line == 1 && !gal ? CellColor : Color.Transparent);
                if (el.BackgroundColor != bgColor)
                {
                    el.BackgroundColor = bgColor;
                }

                if (alone)
                {
                    currentCol = 1;
                }

                currentLine = line;
                double yPoint = (((currentLine == 1 ? 0 : (currentLine - 2) * lineHeight + (gal ? 0 : Theme.ListInnerPadding) + (designLabels ? lineHeight : firstLineHeight)) + galleryModeVerticalLayoutShift) + (lf.ToShow == false ? toAddLineHeight : 0)) + (any ? (currentLine - 1) * 15 : 0);
                var labelLineWidth = updateLabelsWidth ? 0 : el.WidthRequest;

                // Column 1 starts at the left padding, plus the icon widths on an RTL first line
                // or gallery last line; other columns start at half the cell width.
                double xPoint = leftPadding + (currentCol == 1 ? (currentLine == 1 && Translate.RTL ? canChangeProtocol + iconMenuWidth : (Translate.RTL && gal && lf.Line == lastLineOrderInLine ? iconImgWidth : 0)) : CellWidth / 2);
                var dtMode = any && lf.ToShow;
                // ten is 1 on Android and 0 elsewhere, and is taken off the first-line icon shift.
                var ten = Device.RuntimePlatform == Device.Android != false ? 1 : 0;
                double labelWidth = 0;
                if (el.FontSize != (int)listCellViewFontSize)
                {
                    el.FontSize = (int)listCellViewFontSize;
                }
                // In design mode the width is measured from the field's spanned text, plus padding
                // and font size.
                if (any && updateLabelsWidth)
                {
                    var fieldText = lf.FormatFieldText(null, false, false, true);
                    string text = (fieldText != null ? string.Join(string.Empty, fieldText.Select(s => s?.Text ?? string.Empty)) : string.Empty);
                    labelWidth = (DependencyService.Get<ISystemMethods>().MeasureSpannedString(fieldText, text, el.FontFamily, listCellViewFontSize)) + Padding + el.FontSize;
                    if (alone)
                    {
                        el.DesignCalculatedWidth = labelWidth;
                    }
                }


                // Outside design mode, a label is full width when alone and half width otherwise,
                // minus the first-line icon shift. In LTR the shift applies to column 2, not
                // column 1. For example, width 300, icons 40 and menu 30 on iOS give column 2 a
                // width of 150 − 70 = 80.
                if (updateLabelsWidth)
                {
                    var remainingWidth = CellWidth - (currentLine == 1 ? canChangeProtocol : 0);
                    var nW = dtMode ? (alone ? remainingWidth : (!alone && labelWidth >= remainingWidth / 2 ? remainingWidth / 2 : (labelWidth > 0 ? labelWidth : leftPadding))) : 0;

                    var maxLineW = any && !lf.ColumnToShowValue && labelWidth < CellWidth ? labelWidth : CellWidth;
                    var firstLineShift = currentLine != 1 ? 0 : (alone || Translate.RTL == (currentCol == 1) ? canChangeProtocol + iconMenuWidth - ten : 0);
                    labelLineWidth = dtMode
                                             ? nW
                                             : ((!any || lf.ColumnToShowValue) ? (alone ? CellWidth : CellWidth / 2) - firstLineShift - (gal && lf.Line == lastLineOrderInLine ? iconImgWidth : 0) : maxLineW);

                    if (any && firstFieldInList != null && firstFieldInList == lf)
                    {
                        labelLineWidth = Translate.RTL ? (nextXPoint - (canChangeProtocol + iconMenuWidth + leftPadding)) : (leftPadding + CellWidth) - nextXPoint - canChangeProtocol - iconMenuWidth;
                    }
                }

                // A label that already had a context gets its formatted text set in full, as it
                // also does while search is visible. Otherwise the text string is written only
                // when the display text changed.
                var isFieldInNextCell = el.BindingContext != null;
                if (el.BindingContext != lf)
                {
                    el.BindingContext = lf;
                }
                if (el.IsBold != IsBold)
                {
                    el.IsBold = IsBold;
                }
                if (el.Factor != cellsInRowFactor)
                {
                    el.Factor = cellsInRowFactor;
                }
                if ((((parentList)?.BindingContext as RecordListViewModel)?.IsSearchVisible ?? false) | isFieldInNextCell)
                {
                    el.CustomFormattedText = lf.DisplayText;
                }
                else if (!lf.DisplayText.Equals(el.CustomFormattedText?.ToString()))
                {
                    el.CustomFormattedTextString = lf.DisplayText;
                }

                setHorizontalAlignment(el, gal, galIS);
                if (gal)
                {
                    double blockWidth = currentLine == 1 ? iconMenuWidth : (parentList.MaxRow == currentLine ? iconImgWidth : 0);
                    double imageX = (Translate.RTL ? blockWidth : pictureSize + BorderWidth);
                    xPoint = leftPadding + imageX;
                    labelLineWidth = CellWidth - pictureSize - BorderWidth - blockWidth;
                    var text = lf.FieldText != null ? string.Join(" ", lf.FieldText.Select(v => v?.Text ?? string.Empty)) : string.Empty;

                    if (Device.RuntimePlatform != Device.iOS)
                    {
                        makeTextInTheMiddle(alone && (currentLine == 1 || parentList.MaxRow == currentLine) && galIS == GalleryViewMode.ImageUp,
                                            text, blockWidth, ref labelLineWidth, ref xPoint);
                    }
                    else
                    {
                        el.Padding = GalleryImageState == GalleryViewMode.ImageUp ? imageX : 0;
                    }
                }
                // In design mode, non-alone shown fields flow from nextXPoint, leftward in RTL. A
                // label starting left of the padding is clamped, and its width shrinks by the
                // overshoot: x 4 with padding 10 becomes x 10 with 6 less width.
                if (any)
                {
                    if ((lf.ToShow && !alone))
                    {
                        xPoint = (Translate.RTL ? nextXPoint - labelLineWidth : nextXPoint);
                    }
                    else if (lf.ColumnToShowValue == false)
                    {
                        xPoint = (Translate.RTL ? CellWidth - labelLineWidth : 0);
                    }
                    if (xPoint < leftPadding)
                    {
                        double newX = leftPadding - xPoint;
                        xPoint = leftPadding;
                        labelLineWidth -= newX;
                    }
                }
                el.WidthRequest = labelLineWidth;
                el.HeightRequest = (currentLine == 1 && !designLabels) ? firstLineHeight : lineHeight;
                // The swipe offset moves the cell's own labels but not those in the design scroll.
                CustomLayout.SetLayoutBounds(el, new Rectangle((designLabels ? 0 : swipeDeltaX) + xPoint, yPoint, labelLineWidth, el.HeightRequest));
                if (dtMode && !alone)
                {
                    nextXPoint = Translate.RTL ? xPoint : xPoint + labelLineWidth;
                }
                counter++;
            }
            // With maxLine 2 this raises lin to at least 1 outside gallery mode; lin already
            // starts at 1.
            lin = !gal && maxLine - 1 > lin ? maxLine - 1 : lin;
            return lin;
        }
        #endregion
    }
}
