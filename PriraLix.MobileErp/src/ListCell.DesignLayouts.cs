/*
 * Drives the design-mode overlays of a list cell: drag-and-drop handlers, design copies of the
 * cell's icons, boxes between text lines and beside labels, and the scroll and border views drawn
 * around the cell. Drag handlers put the dragged ListField into the drag data under
 * "dragSourceProperty", and the drop handlers read it back to forward deletes and swaps to the
 * RecordListViewModel. Each overlay is added as a child of the cell's main CustomLayout and placed
 * from the bounds of the real children it mirrors. The shared updateDesignIcons flag, set on an
 * icon drop, makes the next icon layout pass build new design images instead of reusing them by
 * index, and that pass clears it.
 */
using Xamarin.Forms;

using PriraLix.MobileErp.Models;
using Xamarin.Essentials;
using System.Threading.Tasks;
using Math = System.Math;
using System.Collections.Generic;
using System;
using Page = Xamarin.Forms.Page;
using System.Linq;
using View = Xamarin.Forms.View;
using Xamarin.Forms.Internals;
using Rectangle = Xamarin.Forms.Rectangle;
using System.Dynamic;

namespace PriraLix.MobileErp
{
    public partial class ListCell : ViewCell, IResizableCell, IDisposable
    {
        /// <summary>
        /// Detaches each child of the main layout before the layout is cleared. Images lose their
        /// gesture commands, source and recognizers, labels drop their gestures, and any other
        /// IDisposable child is disposed; every child then loses its binding context.
        /// </summary>
        private void disposeChildren(CustomLayout mainView)
        {
            if (mainView != null)
            {
                for (int i = mainView.Children.Count - 1; i >= 0; i--)
                {
                    View ch = mainView.Children[i];
                    // A ListCellImage with no recognizers fails this test and falls to the else
                    // branch, where it is disposed only if it implements IDisposable.
                    if (ch is ListCellImage img && img.GestureRecognizers != null && img.GestureRecognizers.Count > 0)
                    {
                        foreach (IGestureRecognizer ig in img.GestureRecognizers)
                        {
                            if (ig is TapGestureRecognizer tgr)
                            {
                                tgr.Command = null;
                            }
                            if (ig is SwipeGestureRecognizer sgr)
                            {
                                sgr.Command = null;
                            }
                        }
                        img.Source = null;
                        img.GestureRecognizers.Clear();
                    }
                    else
                    {
                        if (ch is ListCellLabel lcl)
                        {
                            lcl.AddRemoveGestures(false);
                        }
                        else
                        {
                            if (ch is IDisposable)
                            {
                                ((IDisposable)ch).Dispose();
                            }
                        }
                    }
                    ch.BindingContext = null;
                }
                // Any exception thrown while clearing is caught and discarded, so teardown returns
                // normally.
                try
                {
                    mainView.Children.Clear();
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Creates the converter on first access and hands back the same instance afterwards.
        /// </summary>
        static IValueConverter linesToHideIcon
        {
            get
            {
                if (_linesToHideIcon == null)
                {
                    _linesToHideIcon = new linesToHideIconConverter();
                }
                return _linesToHideIcon;
            }
        }

        /// <summary>
        /// Created lazily per cell and reused on later reads.
        /// </summary>
        public TintColorConverterClass TintColorConverter
        {
            get
            {
                if (tintColorConverter == null)
                {
                    tintColorConverter = new TintColorConverterClass();
                }
                return tintColorConverter;
            }
        }

        public static bool DoNotDrawCellUntilReset { get; set; } = false;

        internal static bool ResetFastLayouts { get; set; } = false;

        /// <summary>
        /// Gives the X where laying out starts: the left padding for left-to-right text, or the
        /// right edge for RTL. With CellWidth 300 and leftPadding 10 this returns 10, or 310 under
        /// RTL.
        /// </summary>
        private double resetDesignNextXPoint()
        {
            if (!Translate.RTL)
            {
                return leftPadding;
            }
            return CellWidth + leftPadding;
        }

        /// <summary>
        /// Resolves the ListField bound to the view that owns a drag or drop recognizer; any other
        /// sender, or a binding context that is not a ListField, yields null.
        /// </summary>
        private ListField getGestureField(object sender)
        {
            Element gestureElement = sender is DragGestureRecognizer dragGesture
                 ? dragGesture.Parent
                 : sender is DropGestureRecognizer dropGesture
                ? dropGesture.Parent
                : null;
            return gestureElement?.BindingContext as ListField;
        }

        /// <summary>
        /// Only removes overlays, when there is no view model or design mode is off; nothing is
        /// added here.
        /// </summary>
        private void addRemoveDesignLayouts()
        {
            if (getBindingContext == null || !getBindingContext.DesignModeEnabled)
            {
                removeDesignLayouts();
            }
        }

        /// <summary>
        /// Returns early unless the icon stack and the main layout both exist; after that it only
        /// empties the tracking list and leaves any images already in the layout in place.
        /// </summary>
        private void addDesignLayouts()
        {
            if (!(cellIcons is ItemStack icons) || !(base.View is CustomLayout mainView))
            {
                return;
            }
            if (iconsDesignLayouts.Count > 0)
            {
                iconsDesignLayouts.Clear();
            }
        }

        /// <summary>
        /// Takes tracked images out of the main layout but keeps them in iconsDesignLayouts; the
        /// Contains check skips images that are not children.
        /// </summary>
        private void removeDesignLayouts()
        {
            if (iconsDesignLayouts == null || !(base.View is CustomLayout mainView))
            {
                return;
            }

            foreach (Image im in iconsDesignLayouts)
            {
                if (mainView.Children.Contains(im))
                {
                    mainView.Children.Remove(im);
                }
            }
        }

        //--------------- DROP methods -------------

        private void dropToBackgroundBox(object sender, DropEventArgs e)
        {
            // Reads the payload that iconDragStarting stores under this key.
            object dragSource = e.Data.Properties.ContainsKey("dragSourceProperty") ? e.Data.Properties["dragSourceProperty"] : null;
            // Only fields with ColumnToShowValue set are deleted when dropped on the background;
            // any other drop is ignored.
            if (dragSource is ListField lf && lf.ColumnToShowValue)
            {
                if (parentList?.BindingContext is RecordListViewModel vm)
                {
                    mainList.DisplayDesignFloatButton(false, false);
                    vm.DesignDeleteCommand(dragSource, true);
                }
            }
        }

        //--------------- DRAG AND DROP METHODS -------------

        private void iconDragStarting(object sender, DragStartingEventArgs e)
        {
            // Stores the dragged field in the drag data so the drop handlers can find it. The
            // design menu is shown on every platform except UWP.
            if ((sender as DragGestureRecognizer)?.Parent?.BindingContext is ListField lf)
            {
                ContentPage.StartAnimationCooldown();
                if (Device.RuntimePlatform != "UWP")
                {
                    ContentPage.DesignShowMenu((sender as DragGestureRecognizer)?.Parent as View);
                }
                e.Data.Properties["dragSourceProperty"] = lf;
            }
        }
        /// <summary>
        /// Raised on the drag source once its drop completes; when the source is an image bound to
        /// a ListField, that field is deleted from the cell's icons.
        /// </summary>
        private void iconDragEventDropped(object sender, DropCompletedEventArgs e)
        {
            if ((sender as DragGestureRecognizer)?.Parent is Image fromImageSender)
            {
                if (fromImageSender.BindingContext is ListField lf)
                {
                    getBindingContext?.DesignDeleteCellIcon(lf);
                }
            }
        }

        /// <summary>
        /// Marks the drop handled and sets both update flags so the next layout pass rebuilds
        /// design images and label widths before the two fields are swapped.
        /// </summary>
        private void designIconDrop(object sender, DropEventArgs e)
        {
            e.Handled = true;
            updateLabelsWidth = true;
            updateDesignIcons = true;
            ContentPage.DesignRemoveDragMenu();
            ListField dragSource = e.Data.Properties.ContainsKey("dragSourceProperty") ? e.Data.Properties["dragSourceProperty"] as ListField : null;
            ListField targetField = (sender as DropGestureRecognizer)?.Parent?.BindingContext as ListField;
            // The swap runs only when both the dragged field and the target's field resolve.
            if (dragSource != null && targetField != null)
            {
                getBindingContext?.DesignExchangeItems(dragSource, targetField);
            }
        }
        /// <summary>
        /// Keeps as many DesignUpperImage children as the icon stack has icons and removes the
        /// rest. With 5 design images and 3 icons, indices 3 and 4 are removed and lose their
        /// binding and gesture.
        /// </summary>
        void removeExtraDesignIcons()
        {
            if (!(base.View is CustomLayout mainView) || !(cellIcons is ItemStack icons))
            {
                return;
            }

            // ToList takes a snapshot so children can be removed without changing the sequence
            // being walked.
            List<View> designIcons = mainView.Children?.Where((ch) => ch is DesignUpperImage)?.ToList();
            int count = icons.Children != null ? icons.Children.Count : 0;

            if (designIcons != null && designIcons.Count > count)
            {
                for (int i = 0; i < designIcons.Count; i++)
                { //remove extra icons
                    if (i >= count)
                    {
                        View designIcon = designIcons[i];
                        if (mainView.Children.Contains(designIcon))
                        {
                            mainView.Children.Remove(designIcon);
                        }
                        designIcon.BindingContext = null;
                        disposeIconGesture(designIcon as Image);
                    }
                }
            }
        }
        /// <summary>
        /// Removes every DesignUpperImage from the main layout after their gestures are disposed.
        /// </summary>
        void removeDesignIconLayouts()
        {
            if (!(base.View is CustomLayout mainView))
            {
                return;
            }

            disposeIconsGestures();
            List<View> designIcons = mainView.Children?.Where((ch) => ch is DesignUpperImage)?.ToList();
            if (designIcons != null)
            {
                foreach (View designIcon in designIcons)
                {
                    mainView.Children.Remove(designIcon);
                    designIcon.BindingContext = null;
                }
            }
        }
        /// <summary>
        /// Matches each icon in the stack to a design image by index, building new images when
        /// updateDesignIcons is set and reusing existing ones otherwise, then places each image
        /// over its icon.
        /// </summary>
        private async Task layoutDesignIconsLayouts()
        {
            ItemStack icons = cellIcons as ItemStack;
            CustomLayout mainView = base.View as CustomLayout;
            RecordListViewModel vm = getBindingContext;
            if (mainView == null || vm == null || icons == null || !vm.DesignModeEnabled)
            {
                return;
            }

            double startX = CustomLayout.GetLayoutBounds(icons).X;
            int i = 0;
            foreach (View child in icons.Children)
            {
                // Design mode can be switched off during an await, so it is checked on each pass;
                // leaving here keeps updateDesignIcons set.
                if (vm.DesignModeEnabled == false)
                {
                    return;
                }
                // A null child still advances the index, so indices stay aligned with stack
                // positions.
                if (child == null) { i++; continue; }
                var designImageLayout = updateDesignIcons ? await createDesignImageFromIcon(child, i) : getDesignImageForItem(i);
                // A reused image bound to a different field than the icon at this index is swapped
                // for a fresh one, and the old one is dropped from the tracking list and the
                // layout.
                if (designImageLayout != null && !updateDesignIcons && designImageLayout.BindingContext != null && designImageLayout.BindingContext != child.BindingContext)
                {
                    var newDesignImageLayout = await createDesignImageFromIcon(child, i);
                    iconsDesignLayouts.Remove(designImageLayout);
                    designImageLayout.BindingContext = null;
                    if (mainView.Children.Contains(designImageLayout))
                    {
                        mainView.Children.Remove(designImageLayout);
                    }
                    designImageLayout = newDesignImageLayout;
                }
                if (designImageLayout == null)
                {
                    designImageLayout = await createDesignImageFromIcon(child, i);
                }
                if (designImageLayout != null)
                {
                    Rectangle bounds = CustomLayout.GetLayoutBounds(child); //set new bounds only of the icon exists. Else take previous bounds
                    // Icon bounds are relative to the stack, so adding the stack's X places the
                    // copy in main-layout coordinates; an icon at X 24 in a stack at X 200 lands
                    // at 224.
                    bounds.X += startX;
                    CustomLayout.SetLayoutBounds(designImageLayout, bounds);
                }

                // Images already in the layout are only moved; new ones are tracked, bound to the
                // icon's field and added.
                if (designImageLayout != null && !mainView.Children.Contains(designImageLayout))
                {
                    iconsDesignLayouts.Add(designImageLayout);
                    designImageLayout.BindingContext = child.BindingContext;
                    mainView.Children.Add(designImageLayout);
                }
                i++;
            }
            updateDesignIcons = false;
        }
        /// <summary>
        /// Synchronous counterpart of the async pass: it never creates images and only repositions
        /// and attaches the ones getDesignImageForItem returns.
        /// </summary>
        void updateDesignIconsLayouts()
        {
            ItemStack icons = cellIcons as ItemStack;
            CustomLayout mainView = base.View as CustomLayout;
            RecordListViewModel vm = getBindingContext;
            if (mainView == null || vm == null || icons == null || !vm.DesignModeEnabled)
            {
                return;
            }

            // As in the async pass, the stack's X offset is added to the icon bounds.
            double startX = CustomLayout.GetLayoutBounds(icons).X;
            int i = 0;
            foreach (View child in icons.Children)
            {
                if (vm.DesignModeEnabled == false)
                {
                    return;
                }
                if (child != null)
                {
                    DesignUpperImage img = getDesignImageForItem(i);
                    if (img != null)
                    {
                        Rectangle layoutBounds = CustomLayout.GetLayoutBounds(child); //set new bounds only of the icon exists. Else take previous bounds
                        layoutBounds.X += startX;
                        CustomLayout.SetLayoutBounds(img, layoutBounds);
                    }
                    if (img != null && !mainView.Children.Contains(img))
                    {
                        iconsDesignLayouts.Add(img);
                        img.BindingContext = child.BindingContext;
                        mainView.Children.Add(img);
                    }
                }
                i++;
            }
            updateDesignIcons = false;
        }

        /// <summary>
        /// Adds one height per row by keeping the first rectangle for each distinct Y. Rectangles
        /// at Y 0 (height 20), Y 0 (height 20) and Y 25 (height 18) give 38.
        /// </summary>
        private double designCountCatalogLines()
        {
            var Layouts = mainList?.listCellLayouts;
            if (Layouts == null)
            {
                return 0;
            }
            double height = 0;
            foreach (Rectangle rect in Layouts.Values.DistinctBy((f) => f.Y))
            {
                height += rect.Height;
            }
            return height;
        }

        /// <summary>
        /// Keeps one DesignBetweenLineBoxView per distinct visible line, starting at the first-line
        /// height and stepping down by line height plus 15. With a first-line height 30 and line
        /// height 20 the boxes sit at 30, 65 and 100.
        /// </summary>
        private void updateDesignBoxViews()
        {
            if (this.DesignModeEnabled == false || parentList == null)
            {
                return;
            }
            var mainView = base.View as CustomLayout;
            double yPos = listCellViewFirstLineHeightSize;
            List<ListField> filteredLabelsToShow = (base.BindingContext as ListRecord)?.ListFields?.Where((l) => l.ToShow)?.DistinctBy((l) => l.Line)?.ToList();
            int catalogLinesCount = filteredLabelsToShow != null ? filteredLabelsToShow.Count : 0;
            var ourChildren = mainView?.Children?.Where((ch) => ch is DesignBetweenLineBoxView)?.ToList();
            int catalogIndex = 0;
            // While the cell is swiped, all line boxes and inline boxes are removed and disposed
            // instead of being laid out.
            if (this.SwipeState != SwipeState.None)
            {
                if (ourChildren != null && ourChildren.Count > 0)
                {
                    foreach (View view in ourChildren)
                    {
                        mainView?.Children?.Remove(view);
                        view.BindingContext = null;
                        if (view is DesignBetweenLineBoxView dbb)
                        {
                            dbb.Dispose();
                        }
                    }
                }
                removeInlineBoxes();
                return;
            }
            if (ourChildren != null && ourChildren.Count > 0)
            {
                foreach (View view in ourChildren)
                {
                    // Boxes beyond the number of lines are left in the layout but are neither
                    // rebound nor moved.
                    if (catalogIndex >= catalogLinesCount)
                    {
                        break;
                    }
                    view.BindingContext = filteredLabelsToShow[catalogIndex];
                    // Reused boxes follow the swipe offset; new boxes created below start at
                    // leftPadding only.
                    CustomLayout.SetLayoutBounds(view, new Rectangle(swipeDeltaX + leftPadding, yPos, view.WidthRequest, view.HeightRequest));
                    yPos += listCellViewLineHeightSize + 15;
                    catalogIndex++;
                }
            }
            if (catalogLinesCount > 0)
            {
                int bCControlCount = mainView?.Children?.Where((ch) => ch is DesignBetweenLineBoxView)?.Count() ?? 0;
                // The loop starts at the current box count, and catalogIndex continues after the
                // reused boxes, so only missing lines get new boxes.
                for (int i = bCControlCount; i < catalogLinesCount; i++)
                {
                    ListField l = filteredLabelsToShow[catalogIndex];
                    addViewBetweenLines(l, yPos);
                    yPos += listCellViewLineHeightSize + 15;
                    catalogIndex++;
                }
                layoutInlineBoxes();
            }
        }

        void addViewBetweenLines(ListField lf, double yPosition)
        {
            if (!(base.View is CustomLayout mainView))
            {
                return;
            }

            // The box's size is derived from the current cell width at creation.
            DesignBetweenLineBoxView dbb = new DesignBetweenLineBoxView(CellWidth) { BindingContext = lf };
            CustomLayout.SetLayoutBounds(dbb, new Rectangle(leftPadding, yPosition, dbb.WidthRequest, dbb.HeightRequest));

            mainView.Children.Add(dbb);
        }

        /// <summary>
        /// Pairs each label showing a column value with an inline box in child order and places the
        /// box at the label's edge, ten units above it.
        /// </summary>
        void layoutInlineBoxes()
        {
            var lbls = (base.View as CustomLayout)?.Children?.Where((ch) => ch is ListCellLabel && ((ListCellLabel)ch).BindingContext is ListField lf && lf.ColumnToShowValue)?.ToList();
            if (lbls == null || lbls.Count == 0) return;
            initInlineBoxes(lbls);
            var boxViews = (base.View as CustomLayout)?.Children?.Where(ch => ch is DesignInlineLabelBoxView)?.ToList();
            // If the counts still differ after reconciling, no box is moved.
            if (lbls == null || boxViews == null || boxViews.Count != lbls.Count) return;
            for (int i = 0; i < boxViews.Count; i++)
            {
                View lbl = lbls[i];
                View boxView = boxViews[i];
                if (boxView == null) continue;
                if (boxView.BindingContext != lbl.BindingContext)
                {
                    boxView.BindingContext = lbl.BindingContext;
                }
                Rectangle layoutBounds = CustomLayout.GetLayoutBounds(lbl);
                // A label alone in its line puts the box at DesignCalculatedWidth minus half a box
                // width (LTR) or width minus DesignCalculatedWidth minus half (RTL); other labels
                // use their right edge (LTR) or left edge (RTL). With a box width of 20, a label
                // at X 50 and width 100 gives 140 in LTR.
                double xPoint = lbl is ListCellLabel applcl && applcl.AloneInLine
                    ? layoutBounds.Width - (Translate.RTL ? applcl.DesignCalculatedWidth : layoutBounds.Width - applcl.DesignCalculatedWidth) - (DesignInlineLabelBoxView.DesignBoxViewWidth / 2)
                    : layoutBounds.X + (Translate.RTL ? 0 : layoutBounds.Width) - (DesignInlineLabelBoxView.DesignBoxViewWidth / 2);
                double yPoint = layoutBounds.Y - 10;
                // An X outside the cell is clamped to leftPadding on the left or to half a box
                // width inside CellWidth on the right.
                if (xPoint < 0 || xPoint > CellWidth)
                {
                    xPoint = xPoint < 0 ? leftPadding : CellWidth - (DesignInlineLabelBoxView.DesignBoxViewWidth / 2);
                }
                CustomLayout.SetLayoutBounds(boxViews[i], new Rectangle(xPoint, yPoint, boxView.WidthRequest, boxView.HeightRequest));
            }
        }

        /// <summary>
        /// Brings the number of inline boxes to the number of labels, adding new boxes or removing
        /// the surplus.
        /// </summary>
        void initInlineBoxes(List<View> lblsList)
        {
            if (lblsList == null || lblsList.Count == 0)
            {
                return;
            }

            List<DesignInlineLabelBoxView> div = (base.View as CustomLayout)?.Children?.Where((ch) => ch is DesignInlineLabelBoxView)?.Cast<DesignInlineLabelBoxView>()?.ToList();
            int boxViewsCount = div != null ? div.Count : 0;
            if (boxViewsCount < lblsList.Count)
            {
                for (int i = 0; i < (lblsList.Count - boxViewsCount); i++)
                {
                    (base.View as CustomLayout)?.Children?.Add(new DesignInlineLabelBoxView());
                }
            }
            else if (div != null && boxViewsCount > lblsList.Count)
            {
                // Take removes the surplus from the front; with 5 boxes and 3 labels, the first 2
                // are removed.
                var extraBoxes = div.Take(boxViewsCount - lblsList.Count)?.ToList();
                removeInlineBoxes(extraBoxes);
            }
        }
        /// <summary>
        /// Removes and disposes every inline box in the main layout.
        /// </summary>
        void removeInlineBoxes()
        {
            var div = (base.View as CustomLayout)?.Children?.Where((ch) => ch is DesignInlineLabelBoxView)?.Cast<DesignInlineLabelBoxView>()?.ToList();
            removeInlineBoxes(div);
        }
        /// <summary>
        /// Each box is taken out of the layout before being disposed.
        /// </summary>
        void removeInlineBoxes(List<DesignInlineLabelBoxView> list)
        {
            if (list != null)
            {
                foreach (DesignInlineLabelBoxView dilb in list)
                {
                    (base.View as CustomLayout)?.Children?.Remove(dilb);
                    dilb.Dispose();
                }
            }
        }

        /// <summary>
        /// Places both design scroll views just below the cell, then frames the cell with left,
        /// right and bottom borders. With leftPadding 10 and BorderWidth 2, wb is 6, the left
        /// border sits at X 10, the right at 10 + CellWidth and the bottom at X 6.
        /// </summary>
        private void updateDesignLayouts()
        {
            double wb = leftPadding - BorderWidth * 2;
            // Both scroll views share this position; one starts CellHeight minus leftPadding below
            // the parent list's top.
            double yp = CustomLayout.GetLayoutBounds(parentList).Y + CellHeight - leftPadding;
            CustomLayout.SetLayoutBounds(designLabelsScroll, new Rectangle(leftPadding + BorderWidth, yp, designLabelsScroll.WidthRequest, designLabelsScroll.HeightRequest));
            CustomLayout.SetLayoutBounds(designCommandsScroll, new Rectangle(leftPadding + BorderWidth, yp, designCommandsScroll.WidthRequest, designCommandsScroll.HeightRequest));
            yp = CustomLayout.GetLayoutBounds(this).Y;
            // When the cell's own Y is zero or less, the parent list's Y is used as the vertical
            // origin.
            if (yp <= 0) yp = CustomLayout.GetLayoutBounds(parentList).Y;
            yp += leftPadding;
            CustomLayout.SetLayoutBounds(designCellBorderLeft, new Rectangle(wb + BorderWidth * 2, yp, designCellBorderLeft.WidthRequest, designCellBorderLeft.HeightRequest));
            CustomLayout.SetLayoutBounds(designCellBorderRight, new Rectangle(leftPadding + CellWidth, yp, designCellBorderRight.WidthRequest, designCellBorderRight.HeightRequest));
            // The bottom border sits under the cell and the labels scroll view together.
            yp += CellHeight + (designLabelsScroll.HeightRequest);
            CustomLayout.SetLayoutBounds(designCellBorderBottom, new Rectangle(wb, yp, designCellBorderBottom.WidthRequest, designCellBorderBottom.HeightRequest));
        }

        /// <summary>
        /// Sizes the scroll views and borders to the cell; nothing changes while a swipe is in
        /// progress or the cell is swiped.
        /// </summary>
        private void updateDesignScroll()
        {
            if (designLabelsScroll == null || this.SwipeInProgress == true || this.SwipeState != SwipeState.None)
            {
                return;
            }
            double sw = CellWidth - borderWidth;
            if (designLabelsScroll.WidthRequest != sw)
            {
                designLabelsScroll.WidthRequest = sw;
                designLabelsScroll.Content.WidthRequest = sw;
                designCommandsScroll.WidthRequest = sw;
                designCommandsScroll.Content.WidthRequest = sw;
            }
            // Counts the children of the labels scroll content, or the hidden fields when there is
            // no content layout, or zero.
            int count = (designLabelsScroll.Content as CustomLayout)?.Children?.Count ?? (base.BindingContext as ListRecord)?.ListFields?.Where((l) => l.ToShow == false)?.Count() ?? 0;
            double sh = CustomLayout.GetLayoutBounds(parentList).Height - CellHeight - ToolbarView.BarHeight + leftPadding;
            if (designLabelsScroll.HeightRequest != sh)
            {
                designLabelsScroll.HeightRequest = sh;
                // Lines plus 15-unit gaps: with 3 items and a line height of 20 the content is
                // 2·15 + 3·20 = 90 high; with none it is three times the view height. This is
                // recomputed only when the scroll height changes.
                designLabelsScroll.Content.HeightRequest = count > 0 ? (count - 1) * 15 + count * listCellViewLineHeightSize : sh * 3;
                designCommandsScroll.HeightRequest = sh;
            }
            designCellBorderLeft.WidthRequest = BorderWidth;
            designCellBorderLeft.HeightRequest = sh + CellHeight;
            designCellBorderRight.WidthRequest = BorderWidth;
            designCellBorderRight.HeightRequest = sh + CellHeight;
            designCellBorderBottom.WidthRequest = CellWidth;
            designCellBorderBottom.HeightRequest = BorderWidth;
            designCellBorderLeft.BackgroundColor = designCellBorderRight.BackgroundColor = designCellBorderBottom.BackgroundColor = CellColor;
            CustomLayout.SetLayoutBounds(designLabelsScroll.Content, new Rectangle(0, 0, designLabelsScroll.Content.WidthRequest, designLabelsScroll.Content.HeightRequest));
        }

        internal static void ResetDesignBackgrounds()
        {
            // Only the first visible cell of the parent list is reset.
            ListCell cell = (ParentList as RecordListListView).VisibleCells.FirstOrDefault() as ListCell;
            if (cell != null)
            {
                cell.ResetDesignBoxColors();
            }
        }

        /// <summary>
        /// Asks every child that implements IResettableBackground to restore its background colour.
        /// </summary>
        internal void ResetDesignBoxColors()
        {
            var mainView = base.View as CustomLayout;
            if (mainView == null || mainView.Children == null)
            {
                return;
            }
            foreach (View ch in mainView.Children.Where((ch) => ch is IResettableBackground))
            {
                ((IResettableBackground)ch).ResetBackgroundColor();
            }
        }
    }
}
