using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;
using Xamarin.Forms;
using PriraLix.MobileErp.Models;

namespace PriraLix.MobileErp
{
    /// <summary>
    /// Record-list page that shows one bound RecordListViewModel as cards, gallery, carousel or a
    /// resizable table, plus search, filter and scroll floating buttons, calendar navigation, up to
    /// three stacked page toolbars and design-mode overlays.
    /// </summary>
    public class RecordListView : ContentPage
    {
        /// <summary>
        /// Design overlays are created only in createDesignViews when App.IsDesignApp is set, so
        /// outside the design app these stay null. isCalculatedChild and layoutChildrenViews
        /// compare children against them by reference to keep them out of the fixed-height sums and
        /// the vertical stacking.
        /// </summary>
        internal DesignLabelsScroll designLabelsScroll;
        internal DesignCommandsScroll designCommandsScroll;
        internal BoxView designCellBorderLeft;
        internal BoxView designCellBorderRight;
        internal BoxView designCellBorderBottom;

        /// <summary>
        /// Recomputed by recalculateSidePadding before every height calculation that uses it, so a
        /// value assigned from outside lasts only until the next row-height or upper-box update.
        /// </summary>
        public int SidePadding { get; set; }
        protected SearchView searchView { get; set; }
        protected CustomLayout mainLayout { get; set; }
        private BoxView upperBox { get; set; }
        /// <summary>
        /// The list view object is replaced by reinitListView when table mode ends, and in table
        /// mode it is moved out of mainLayout into the table layout, so code must not keep its own
        /// reference across mode changes.
        /// </summary>
        protected RecordListListView listview { get; set; }
        protected CustomCarouselView carouselView { get; set; }
        protected CategoriesPathView pathView { get; set; }
        private OkCancelBar calendarBar { get; set; }
        private LinesCountBar linesCountBar { get; set; }
        private FloatingButton filterButton { get; set; }
        private FloatingButton scrollToTopButton { get; set; }
        private FloatingButton scrollToBottomButton { get; set; }
        /// <summary>
        /// Returns -1 when no list view exists yet, for example before initView has run or after
        /// DisposeResources set listview to null.
        /// </summary>
        internal int CellHeight { get { return listview == null ? -1 : listview.CellHeight; } }


        /// <summary>
        /// Read-only on the page; the value arrives through the two-way binding to the view model's
        /// MultipleSelection set up in the constructor.
        /// </summary>
        public bool MultipleSelection { get { return (bool)this.GetValue(MultipleSelectionProperty); } }

        private static double paddingFromRight = ToolbarView.ButtonSize - ToolbarView.ButtonIconSize;
        /// <summary>
        /// Computed once when the type is initialised from the theme's first-line height and card
        /// icon scale, then truncated to an int.
        /// </summary>
        public static int IconSize = (int)(Theme.ListCellViewFirstLineHeightSize * Theme.CardIconsScale);

        public static BindableProperty MultipleSelectionProperty = BindableProperty.Create(propertyName: "MultipleSelection", returnType: typeof(Boolean), declaringType: typeof(ListCell), defaultValue: false, defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Default gallery image height equals four ordinary text lines plus one first line, the
        /// same line sizes used by RowCellHeight.
        /// </summary>
        public static double DefaultGalleryModeImageSize = Theme.ListCellViewLineHeightSize * 4 + Theme.ListCellViewFirstLineHeightSize;
        /// <summary>
        /// UWP gets a wider minimum padding; recalculateSidePadding turns this into SidePadding, so
        /// on other platforms the minimum of 12 becomes a padding of about 5 or 6 depending on the
        /// border width.
        /// </summary>
        public static int MinimumSidePadding = (Device.RuntimePlatform == Device.UWP) ? 40 : 12;

        internal Color HeaderColor = Color.FromHex("eeeeee");

        /// <summary>
        /// Image size for gallery cells: with several cells per row it equals the cell width; with
        /// one cell and ImageUp it fills the remaining strip; in gallery mode it never exceeds the
        /// cell width.
        /// </summary>
        public virtual double GalleryModeImageSize
        {
            get
            {
                // Width of one cell when CellsInRow cells share a row, computed by ListCell with
                // no extra margin.
                double cellWidth = ListCell.CalculateCellWidth(CellsInRow, 0);
                // The default size shrinks by the cells-per-row factor, so more cells per row give
                // smaller images in the single-image case.
                double maxAnswer = RecordListView.DefaultGalleryModeImageSize / ListCell.CalculateFactor(CellsInRow);
                // With several cells in a row the image is square and as wide as its cell.
                if (CellsInRow > 1)
                    maxAnswer = cellWidth;
                RecordListViewModel rec = BindingContext as RecordListViewModel;
                // A single column showing the image above the text takes whatever height is left
                // on screen, which can be larger than the cell width; the gallery clamp below then
                // limits it.
                if ((rec != null) && (rec.GalleryImageState == GalleryViewMode.ImageUp) && (CellsInRow == 1))
                {
                    maxAnswer = calculateStripImageSize();
                }
                if (IsGalleryMode && (maxAnswer > cellWidth))
                    maxAnswer = cellWidth;
                return maxAnswer;
            }
        }

        /// <summary>
        /// Height left for a single-row image: the total page height minus the measured non-list
        /// children, the text part of the row and the toolbar (zero on iOS or while search is
        /// shown). Returns 0 when no children can be measured.
        /// </summary>
        private double calculateStripImageSize()
        {
            var candidateRowCellHeight = calculateRowCellHeightWithoutImageSize(BindingContext as RecordListViewModel);
            // Sums the HeightRequest of the fixed children; the result is null only when
            // mainLayout or its Children collection is null, which happens after DisposeResources.
            var rest = mainLayout?.Children?.Where(ch => isCalculatedChild(ch)).Select(ch => ch.HeightRequest)?.Sum();
            // Uses the height from the last layout pass when one exists; before the first pass it
            // falls back to the screen height adjusted by the base page's
            // calculateChildViewHeight.
            var totalHeight = (prevHeight > 0) ? prevHeight : this.calculateChildViewHeight(DependencyService.Get<ISystemMethods>().ScreenHeight);
            var toolbarHeight = ((Device.RuntimePlatform == Device.iOS) || ((BindingContext as RecordListViewModel)?.IsSearchVisible ?? false)) ? 0 : ToolbarView.BarHeight;
            if ((rest == null) || !rest.HasValue)
                return 0;
            // For example a total height of 700, fixed children of 150, a text part of 80 and a
            // toolbar of 56 leave 414 for the image. The result can be negative on very short
            // screens.
            return totalHeight - rest.Value - candidateRowCellHeight - toolbarHeight;
        }
        /// <summary>
        /// Children that count toward fixed, non-list height: visible views other than the list,
        /// carousel, table scroll, floating buttons and design overlays.
        /// </summary>
        private bool isCalculatedChild(View ch)
        {
            // List, carousel and table views receive their height from what is left over, and
            // floating buttons float above the content, so counting them would shrink the list
            // twice. Invisible children contribute nothing.
            return (ch != null) && !(ch is CustomCarouselView) && !(ch is ListView) && !(ch is FloatingButton) && !(ch is TableScrollView) &&  ch.IsVisible && (ch != designLabelsScroll) && (ch != designCommandsScroll) && (ch != designCellBorderLeft) && (ch != designCellBorderRight) && (ch != designCellBorderBottom);
        }


        /// <summary>
        /// Bound two-way to the view model's IsGalleryMode in the constructor; every change runs
        /// viewModeChanged, which remarks the middle visible record and forces a relayout.
        /// </summary>
        public static BindableProperty IsGalleryModeProperty = BindableProperty.Create(propertyName: "IsGalleryMode", returnType: typeof(Boolean), declaringType: typeof(RecordListView), defaultValue: false, defaultBindingMode: BindingMode.TwoWay, propertyChanged: viewModeChanged);
        public bool IsGalleryMode
        {
            get { return (bool)this.GetValue(IsGalleryModeProperty); }
            set { this.SetValue(IsGalleryModeProperty, value); }
        }
        /// <summary>
        /// Shared handler for gallery mode, cells per row and image-state changes; the middle
        /// visible record is marked first so the list can return to it after the relayout.
        /// </summary>
        private static void viewModeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var list = bindable as RecordListView;
            if (list != null)
            {
                var rec = list.BindingContext as RecordListViewModel;
                if (rec != null)
                {
                    // VisibleCells is read from the current list view; with no list or no visible
                    // cells nothing is marked and the view simply relays out.
                    var visibleCells = list?.listview?.VisibleCells;
                    if ((visibleCells != null) && (visibleCells.Count > 0))
                    {
                        // The middle cell stands for what the user is looking at, for example 5
                        // visible cells give index 2.
                        var index = visibleCells.Count / 2;
                        // Stores that record as the last visible item so ScrollToLastVisibleItem
                        // can return to it after updateAfterViewModeChange has rebuilt the cells.
                        rec.markLastItem(visibleCells[index].BindingContext as ListRecord, false);
                    }
                }
                // The upper box height comes from SidePadding, which is part of the fixed height,
                // so it is refreshed before the relayout measures the children.
                list.updateUpperBox();
                list.updateAfterViewModeChange();
            }
        }

        /// <summary>
        /// The upper spacer takes the side-padding height and is hidden when that is zero; catalog
        /// lists with top OK/Cancel buttons always get zero.
        /// </summary>
        private void updateUpperBox()
        {
            recalculateSidePadding();
            int newHeightRequest = (this is CatalogListView && (OkCancelBar.OkCancelButtonsPosition == ViewPosition.Top)) ? 0 : SidePadding;
            if (upperBox.HeightRequest != newHeightRequest)
                upperBox.HeightRequest = newHeightRequest;
            var visible = upperBox.HeightRequest > 0;
            if (upperBox.IsVisible != visible)
                upperBox.IsVisible = visible;
        }

        /// <summary>
        /// Clearing prevWidth/prevHeight before calling LayoutChildren defeats its unchanged-size
        /// early exit; the scroll to the last visible item waits 500 ms so it runs after the new
        /// cells exist.
        /// </summary>
        protected void updateAfterViewModeChange(bool scrollTableModeTolLastVisible = true)
        {
            // Does nothing before the first completed layout, when prevWidth or prevHeight is
            // still 0 or -1, or when no view model is bound.
            if ((BindingContext != null) && (prevWidth > 0) && (prevHeight > 0))
            {
                var pw = prevWidth;
                var ph = prevHeight;
                // Zeroing both sizes also makes LayoutChildren treat this as a first pass for the
                // screen size, so restoreImageStateIfNotMatching is not asked to restore gallery
                // settings.
                prevWidth = prevHeight = 0;
                this.LayoutChildren(0, 0, pw, ph);
                // Resizes the existing cells to the width that was just restored, because
                // LayoutChildren only resizes them itself when listWasReset is set.
                layoutLists(pw, true);
                if (scrollTableModeTolLastVisible)
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Task.Delay(500);
                        ScrollToLastVisibleItem();
                        // The view model is read again inside the delayed callback because the
                        // binding context may have changed during the delay.
                        var vm = BindingContext as RecordListViewModel;
                        if (vm != null)
                            vm.dontMarkLastVisible = false;
                    });
            }
        }

        /// <summary>
        /// Reads the view model directly rather than a bindable property, so it is false whenever
        /// no RecordListViewModel is bound.
        /// </summary>
        internal bool IsCarouselMode { get { return (BindingContext as RecordListViewModel)?.IsCarouselMode ?? false; } }

        /// <summary>
        /// Defaults to one cell per row; recreateListedItems groups records by this value, so every
        /// change regroups the items through viewModeChanged and the relayout.
        /// </summary>
        public static BindableProperty CellsInRowProperty = BindableProperty.Create(propertyName: "CellsInRow", returnType: typeof(int), declaringType: typeof(RecordListView), defaultValue: 1, defaultBindingMode: BindingMode.TwoWay, propertyChanged: viewModeChanged);
        public int CellsInRow
        {
            get { return (int)this.GetValue(CellsInRowProperty); }
            set { this.SetValue(CellsInRowProperty, value); }
        }
        /// <summary>
        /// Image placement for gallery cells; RowCellHeight and GalleryModeImageSize both branch on
        /// ImageOnSide and ImageUp, so a change alters row heights and runs viewModeChanged.
        /// </summary>
        public static BindableProperty GalleryImageStateProperty = BindableProperty.Create(propertyName: "GalleryImageState", returnType: typeof(GalleryViewMode), declaringType: typeof(RecordListView), defaultValue: GalleryViewMode.NoImage, defaultBindingMode: BindingMode.TwoWay, propertyChanged: viewModeChanged);
        public GalleryViewMode GalleryImageState
        {
            get { return (GalleryViewMode)this.GetValue(GalleryImageStateProperty); }
            set { this.SetValue(GalleryImageStateProperty, value); }
        }

        /// <summary>
        /// Bound two-way to the view model's IsTableMode; the setter is protected, so outside code
        /// switches modes through the view model.
        /// </summary>
        public static BindableProperty IsTableModeProperty = BindableProperty.Create(propertyName: "IsTableMode", returnType: typeof(bool), declaringType: typeof(RecordListView), defaultValue: false, defaultBindingMode: BindingMode.TwoWay, propertyChanged: IsTableModeChanged);


        /// <summary>
        /// Off Android the switch is delayed by 500 ms and then run on the main thread; on Android
        /// it runs at once.
        /// </summary>
        private static void IsTableModeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var list = bindable as RecordListView;
            if ((list == null) || (list.BindingContext == null))
                return;
            // Any non-bool value is treated as leaving table mode.
            bool isTable = (newValue is bool) ? (bool)newValue : false;
            if (Device.RuntimePlatform != Device.Android)
                Task.Run(async () =>
                  {
                      await Task.Delay(500);
                      Device.BeginInvokeOnMainThread(() =>
                      {
                          list.updateAfterModeChanged(isTable);
                      });
                  });
            else
                list.updateAfterModeChanged(isTable);
        }

        /// <summary>
        /// Cleared after the first updateAfterModeChanged and also in OnBindingContextChanged when
        /// the bound model is not in table mode, so only a model that starts in table mode gets the
        /// Android first-change shortcut.
        /// </summary>
        private bool firstTimeModeChange = true;

        /// <summary>
        /// Shared switch between list and table mode; rebuilds items when none are loaded yet and
        /// no search is active, so the new list has content.
        /// </summary>
        private void updateAfterModeChanged(bool isTableMode)
        {
            // Cached cell rectangles belong to the previous mode, so they are marked unusable
            // before the list or table is rebuilt.
            HasFastLayouts = false;
            var rec = BindingContext as RecordListViewModel;
            // Items is null when nothing has been built yet; a null SearchText keeps an active
            // search result from being replaced by the full record list.
            if ((rec != null) && (rec.Items == null) && (rec.SearchText == null))
                rec.QuickRebuild(rec.RecList?.Items);
            if (isTableMode)
                initTableView();
            else
                reinitListView();
            // The toolbar binding is refreshed after the mode switch so its commands match the new
            // state.
            toolbarView.changeBindingContext();
            // On Android the very first mode change skips the extra relayout and rebuild; iOS also
            // rebuilds the items on the first change, other platforms only on later ones.
            if (!firstTimeModeChange || (Device.RuntimePlatform != Device.Android))
            {
                updateAfterViewModeChange(false);
                if (!firstTimeModeChange || (Device.RuntimePlatform == Device.iOS))
                    rec?.QuickRebuild(rec?.RecList?.Items);
            }
            // Only has an effect in RTL, see scrollToStartTableMode.
            if (isTableMode)
                scrollToStartTableMode();
            firstTimeModeChange = false;
        }


        /// <summary>
        /// Scrolls the table by the amount it is wider than the screen, for example 900 wide on a
        /// 360 screen scrolls to x=540. Off the main thread the scroll is delayed by 200 ms and
        /// marshalled back.
        /// </summary>
        private void scrollToStartTableMode()
        {
            // In LTR the table already starts at x=0; in RTL initTableColumnSizes places the first
            // column at the right edge, so the scroll view has to move to the far end to show it.
            if ((horizontalScroll == null) || !Translate.RTL)
                return;
            var screenWidth = DependencyService.Get<ISystemMethods>().ScreenWidth;
            var dx = (viewWidth > screenWidth) ? (viewWidth - screenWidth) : 0;
            if (dx <= 0)
                return;
            // On the main thread the scroll starts immediately and is not awaited.
            if (App.IsMainThread)
                horizontalScroll.ScrollToAsync(dx, 0, false);
            else Task.Run(async () =>
                {
                    await Task.Delay(200);
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await horizontalScroll.ScrollToAsync(dx, 0, false);
                    });
                });
        }

        /// <summary>
        /// Leaving table mode discards the old list, which lived inside the table layout, and puts
        /// a newly created list at the scroll view's former index.
        /// </summary>
        private void reinitListView()
        {
            // Runs only while the table scroll view is part of mainLayout; if the page was never
            // in table mode the current list is kept.
            if (mainLayout.Children.Contains(horizontalScroll))
            {
                var index = mainLayout.Children.IndexOf(horizontalScroll);
                mainLayout.Children.Remove(horizontalScroll);
                var oldTableViewLayout = horizontalScroll.Content as CustomLayout;
                if ((oldTableViewLayout != null) && oldTableViewLayout.Children.Contains(listview))
                    oldTableViewLayout.Children.Remove(listview);
                // The old list is detached from ListCell's parent tracking before the replacement
                // is created.
                ListCell.RemoveParentList(listview);
                listview = createListView();
                // The new list takes the slot the scroll view had, so the child order that
                // layoutChildrenViews stacks by stays the same.
                mainLayout.Children.Insert(index, listview);
            }
        }

        public bool IsTableMode
        {
            get { return (bool)this.GetValue(IsTableModeProperty); }
            protected set { this.SetValue(IsTableModeProperty, value); }
        }
        /// <summary>
        /// Splitters are added or removed only while the page is in table mode; outside it the
        /// value is just stored.
        /// </summary>
        public static BindableProperty HeaderExpandableProperty = BindableProperty.Create(propertyName: "HeaderExpandable", returnType: typeof(bool), declaringType: typeof(TableView), defaultValue: false, defaultBindingMode: BindingMode.TwoWay, propertyChanged: HeaderExpandablePropertyChanged);
        private static void HeaderExpandablePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var list = bindable as RecordListView;
            if ((list != null) && list.IsTableMode)
                list.addRemoveSplitters((newValue is bool) && (bool)newValue);
        }
        public bool HeaderExpandable { get { return (bool)this.GetValue(HeaderExpandableProperty); } set { this.SetValue(HeaderExpandableProperty, value); } }
        public bool CellLayoutWasCalled { get; internal set; }

        /// <summary>
        /// Per-cell layout caches keyed by an int; resetFastLayoutsForCatalog clears both unless
        /// DoNotResetFastLayouts was set for that pass.
        /// </summary>
        internal Dictionary<int, Rectangle> listCellLayouts { get; private set; } = new Dictionary<int, Rectangle>();
        internal Dictionary<int, List<Rectangle>> pageCellLayouts { get; private set; } = new Dictionary<int, List<Rectangle>>();
        public double TableMinumScroll { get; private set; } = 40;

        /// <summary>
        /// Header rows are 70 percent of the toolbar bar height and splitters half of that, for
        /// example a bar of 56 gives a header of 39.2 and splitters of 19.6.
        /// </summary>
        public double HeaderHeight { get; internal set; } = ToolbarView.BarHeight * 0.7;
        /// <summary>
        /// UWP uses 80 percent of the bar height for table rows, other platforms the full bar
        /// height.
        /// </summary>
        public double TableModeCellHeight { get; internal set; } = ToolbarView.BarHeight * ((Device.RuntimePlatform == Device.UWP) ? 0.8 : 1);
        public double SplitterWidth { get; internal set; } = ToolbarView.BarHeight * 0.7 / 2;
        public bool HorizontalScrollEnabled { get; set; } = true;
        /// <summary>
        /// Each column's stored width includes Spacing on both sides, so with Spacing 1 every
        /// column carries 2 extra units (widthSpace).
        /// </summary>
        internal int Spacing = 1;

        /// <summary>
        /// Moves listview out of mainLayout into a horizontally scrolling TableModeLayout under a
        /// header, then puts the scroll view back where the list sat, at the calendar bar for
        /// catalog lists or just after upperBox.
        /// </summary>
        private void initTableView()
        {
            // Column sizes are computed first because the header created below and
            // layoutTableModeList read them through ColumnSize and viewWidth.
            initTableSizes();
            // The scroll view is taken out of mainLayout before rebuilding and is inserted again
            // at the computed index below.
            if ((horizontalScroll != null) && mainLayout.Children.Contains(horizontalScroll))
                mainLayout.Children.Remove(horizontalScroll);
            if (horizontalScroll == null)
            {
                // The scroll view is created once and reused across mode switches; the handler is
                // removed before it is added so it is never attached twice.
                horizontalScroll = new TableScrollView { Orientation = ScrollOrientation.Horizontal, IsEnabled = true, WidthRequest = DependencyService.Get<ISystemMethods>().ScreenWidth };
                horizontalScroll.Scrolled -= horizontalScrolled;
                horizontalScroll.Scrolled += horizontalScrolled;
            }
            // The list height is read before the list is removed from mainLayout and reused for
            // the first table layout.
            var height = listview.HeightRequest;
            if (mainLayout != null)
            {
                if (mainLayout.Children.Contains(listview))
                    mainLayout.Children.Remove(listview);
                // Off Android every row is built by GetTableCell as a TableModeCell; on Android
                // the existing item template stays.
                if (Device.RuntimePlatform != Device.Android)
                    listview.ItemTemplate = new DataTemplate(() => { return GetTableCell(); });
                // IsTableMode is already set when this runs from the property handler, so
                // RowCellHeight returns the fixed TableModeCellHeight.
                listview.RowHeight = RowCellHeight(BindingContext as RecordListViewModel);

                // A new table layout is created on each entry to table mode, with the header as
                // its first child and the list as its second.
                tableViewLayout = new TableModeLayout();
                tableViewLayout.Children.Add(new TableModeViewHeader(this));
                tableViewLayout.Children.Add(listview);
                horizontalScroll.Content = tableViewLayout;

                // Finds the last OkCancelBar in mainLayout; this local shadows the calendarBar
                // field.
                var calendarBar = mainLayout.Children.LastOrDefault((ch) => ch is OkCancelBar);
                // A catalog list with such a bar puts the table before the bar; other pages put it
                // right after upperBox, and it is appended when neither is present.
                var index = (calendarBar != null) && (this is CatalogListView) ? mainLayout.Children.IndexOf(calendarBar) :
                    ((upperBox != null) && mainLayout.Children.Contains(upperBox)) ? (mainLayout.Children.IndexOf(upperBox) + 1) : -1;
                if (index >= 0)
                    mainLayout.Children.Insert(index, horizontalScroll);
                else
                    mainLayout.Children.Add(horizontalScroll);

                // ViewWidth is the table width that initTableColumnSizes just computed, which can
                // exceed the screen and gives the scroll view its scrollable range.
                layoutTableModeList(ViewWidth, height, true);
            }
        }

        /// <summary>
        /// Any horizontal scroll hides the splitters through the view model, since they are
        /// positioned for the scroll offset at the time they were added.
        /// </summary>
        protected void horizontalScrolled(object sender, ScrolledEventArgs e)
        {
            (BindingContext as RecordListViewModel)?.HideSplitters();
        }

        /// <summary>
        /// Table width: grows to the sum of the column widths in initTableColumnSizes when that sum
        /// is not smaller than the current value, and is recomputed after every ResizeCell. It
        /// starts at 0, so the first computation always sets it to the column sum.
        /// </summary>
        protected double viewWidth;
        TableModeViewHeader tableHeader;
        /// <summary>
        /// Collects each TableModeCell created by the item template; created lazily on the first
        /// cell.
        /// </summary>
        private List<TableModeCell> tableCells;
        protected TableScrollView horizontalScroll;
        CustomLayout tableViewLayout;
        TableModeLayout splittersLayout;
        /// <summary>
        /// columnSizes holds header rectangles and cellSizes row rectangles; for each column they
        /// share x and width and differ only in height.
        /// </summary>
        Rectangle[] columnSizes;
        Rectangle[] cellSizes;
        protected void initTableSizes()
        {
            initTableColumnSizes();
        }
        private void addTableCell(TableModeCell c)
        {
            if (tableCells == null)
                tableCells = new List<TableModeCell>();
            if (c != null)
                tableCells.Add(c);
        }

        /// <summary>
        /// Only forwards to the base page; sizing work happens in LayoutChildren.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        /// <summary>
        /// Sizes the table layout to the view width and the given height, puts the header at the
        /// top with HeaderHeight and gives the list the remaining height below it.
        /// </summary>
        internal void layoutTableModeList(double width, double height, bool forceUpdateHeader = false)
        {
            // Nothing to size until initTableView has created the table layout.
            if (tableViewLayout == null)
                return;

            double vheight = 0;
            // Falls back to the given width while no column sizes have set viewWidth.
            var vwidth = ViewWidth > 0 ? ViewWidth : width;
            var trueXstart = 0d;
            // In RTL a table narrower than the screen is pushed right by the free space so columns
            // align with the right edge.
            if (Translate.RTL)
            {
                // Widths are the inset column widths, so adding widthSpace per column in
                // calculateTableWidth restores the full slot widths.
                var sizes = columnSizes?.Select(s => s.Width)?.ToArray();
                var twidth = calculateTableWidth(sizes, widthSpace);
                // For example a screen of 360 and a table of 300 including spacing leave 360 - 300
                // - 2 = 58 of free space as the x start.
                var free = DependencyService.Get<ISystemMethods>().ScreenWidth - twidth - widthSpace;
                if (free > 0)
                    trueXstart = free;
            }
            if (tableViewLayout != null)
            {
                if (tableViewLayout.WidthRequest != vwidth)
                    tableViewLayout.WidthRequest = vwidth;
                if (tableViewLayout.HeightRequest != height)
                    tableViewLayout.HeightRequest = height;
                // The table layout fills its own requested size at the origin of the scroll view's
                // content.
                CustomLayout.SetLayoutBounds(tableViewLayout, new Rectangle(0, 0, tableViewLayout.WidthRequest, tableViewLayout.HeightRequest));
                var h = GetHeader();
                if (h != null)
                {
                    if (h.WidthRequest != vwidth)
                        h.WidthRequest = vwidth;
                    if (h.HeightRequest != HeaderHeight)
                        h.HeightRequest = HeaderHeight;
                    CustomLayout.SetLayoutBounds(h, new Rectangle(trueXstart, 0, h.WidthRequest, h.HeightRequest));
                    vheight = HeaderHeight;
                    // The list gets what is left under the header, for example 500 - 39 = 461.
                    height -= vheight;
                }
                // Assumes a header exists whenever a redraw is forced; GetHeader returns null if
                // the layout has no TableModeViewHeader.
                if (forceUpdateHeader)
                    h.Redraw();
            }
            if (listview.WidthRequest != vwidth)
                listview.WidthRequest = vwidth;
            // The list starts directly below the header and shares its RTL x start so rows line up
            // with the header columns.
            CustomLayout.SetLayoutBounds(listview, new Rectangle(trueXstart, vheight, vwidth, height));
        }

        /// <summary>
        /// Only horizontal scrolling is applied; dy is ignored and the call does nothing outside
        /// table mode.
        /// </summary>
        public void ScrollBy(double dx, double dy)
        {
            horizontalScroll?.ScrollBy(dx, 0);
        }

        /// <summary>
        /// Computes the sizes lazily on first use; an index past the last column, or no bound view
        /// model, gives Rectangle.Zero.
        /// </summary>
        internal Rectangle ColumnSize(int i)
        {
            if (columnSizes == null)
                initTableColumnSizes();
            if ((columnSizes == null) || (columnSizes.Length <= i))
                return Rectangle.Zero;
            return columnSizes[i];
        }

        /// <summary>
        /// Same lazy pattern as ColumnSize but returns the row-height rectangle.
        /// </summary>
        internal Rectangle CellSize(int i)
        {
            if (cellSizes == null)
                initTableColumnSizes();
            if ((cellSizes == null) || (cellSizes.Length <= i))
                return Rectangle.Zero;
            return cellSizes[i];
        }

        private double widthSpace { get { return 2 * Spacing; } }

        /// <summary>
        /// Sums the widths and adds space once per column, for example [100, 80] with space 2 gives
        /// 184; a null array gives 0.
        /// </summary>
        private double calculateTableWidth(double[] sizes, double space = 0)
        {
            if (sizes == null)
                return 0;
            return sizes.Sum() + (space * sizes.Length);
        }


        /// <summary>
        /// With a font size of 14 the list and page minimums are 56 and 112.
        /// </summary>
        readonly double minColListfieldWidth = Theme.ListCellViewFontSize * 4;
        readonly double minColPagefieldWidth = Theme.ListCellViewFontSize * 8;
        /// <summary>
        /// Builds columnSizes and cellSizes from stored widths when they exist for every field and
        /// none is narrower than the list minimum; otherwise each text column takes its measured
        /// title plus spacing and splitter width, clamped to a minimum, and numeric or language
        /// columns take the minimum directly.
        /// </summary>
        void initTableColumnSizes()
        {
            var rec = BindingContext as RecordListViewModel;
            var fields = rec?.TableItemsNames;
            if (fields == null)
                return;
            // Stored sizes are used only when there is exactly one per field; any mismatch falls
            // back to measuring.
            var storedSizes = rec.TableModeSizes();
            var hasStoredSizes = (storedSizes != null) && (storedSizes.Length > 0) && (storedSizes.Length == fields.Count);

            // Captured before viewWidth may be overwritten with the table width below.
            var viewWidthForSizes = viewWidth;
            columnSizes = new Rectangle[fields.Count];
            cellSizes = new Rectangle[fields.Count];

            // A single stored width under the list minimum less spacing, for example 54 with a
            // minimum of 56, discards all stored widths so every column is measured again.
            if (hasStoredSizes && storedSizes.Any(s => s < minColListfieldWidth - widthSpace))
                hasStoredSizes = false;
            var array = hasStoredSizes ? storedSizes : new double[fields.Count];

            if (!hasStoredSizes)
            {
                for (var i = 0; i < fields.Count; i++)
                {
                    var f = fields[i];
                    if (f == null)
                    {
                        // A null field is logged and keeps a width of 0 in the array.
                        Logger.AddMessageToLog("TableView: initColumnSizes - something went wrong");
                        continue;
                    }
                    // The title is measured when present, otherwise the column name.
                    var title = !string.IsNullOrEmpty(f.Title) ? f.Title : f.ColumnName;
                    var isNumeric = f.Type.IsNumeric() || (f.Type == Models.ColType.Language);
                    var minimumWidthSize = (f is PageField) ? minColPagefieldWidth : minColListfieldWidth;
                    // Numeric and language columns skip measuring and take the minimum width; text
                    // columns take the measured title plus spacing plus one splitter width.
                    var currentWidthSize = isNumeric ? minimumWidthSize :
                        DependencyService.Get<ISystemMethods>().MeasureString(title, Theme.DefaultFontFamily, fontSize) + widthSpace + SplitterWidth;
                    // A per-field size from the view model overrides both the measurement and the
                    // minimum clamp.
                    if (rec.FieldHasTableModeSize(f.ColumnName))
                        currentWidthSize = rec.FieldTableModeSize(f.ColumnName);
                    else if (!isNumeric && (currentWidthSize < minimumWidthSize))
                        currentWidthSize = minimumWidthSize;
                    array[i] = currentWidthSize;
                }
            }
            // When the columns are narrower than the view, the leftover is spread evenly; for
            // example a 300-wide view with columns 80+80+60=220 gives each column 80/3, about 26.7
            // more. Otherwise viewWidth grows to the table width so the horizontal scroll can
            // reach every column.
            var sumOfWidth = calculateTableWidth(array);
            if (sumOfWidth < viewWidthForSizes)
            {
                // Every field counts in the divisor, including null ones, so the leftover is
                // shared across all array slots.
                var addition = (viewWidthForSizes - sumOfWidth) / (fields.Count());
                var i = 0;
                foreach (var f in fields)
                {
                    if (i >= 0 && i < array.Length)
                        array[i] += addition;
                    i++;
                }
            }
            else viewWidth = sumOfWidth;
            // Only freshly computed widths are persisted; stored widths were already saved.
            if (!hasStoredSizes)
            {
                // Sizes are stored together with widthSpace.
                rec.StoreSizes(array, widthSpace);
            }

            // In RTL the columns are laid out from the right edge: x starts at viewWidth and each
            // column is subtracted before it is placed, so the first field ends up rightmost.
            var trueXstart = Translate.RTL ? viewWidth : 0;
            // Example in LTR with sizes [100, 200] and Spacing 1 gives columns at x=1 width 98 and
            // x=101 width 198; in RTL with viewWidth 300 the first column lands at x=201 and the
            // second at x=1.
            for (var i = 0; (i < array.Length) && (i < cellSizes.Length); i++)
            {
                var size = array[i];
                if (Translate.RTL)
                    trueXstart -= size;
                // Each stored width includes 2*Spacing; the rectangle is inset by Spacing on the
                // left and made widthSpace narrower, so a 100-wide slot with Spacing 1 becomes
                // x+1, width 98.
                columnSizes[i] = new Rectangle(trueXstart + Spacing, 0, size - widthSpace, HeaderHeight);
                cellSizes[i] = new Rectangle(trueXstart + Spacing, 0, size - widthSpace, TableModeCellHeight);
                if (!Translate.RTL)
                    trueXstart += size;
            }
        }

        /// <summary>
        /// Widens or narrows column f by delta and shifts every column after it (before it in RTL)
        /// by the same delta, then persists the sizes, relayouts and scrolls horizontally by delta
        /// so the resized edge stays under the finger.
        /// </summary>
        internal void ResizeCell(Field f, double delta)
        {
            // Field order comes from the first item's table fields, so with no items the resize is
            // ignored.
            var fields = (BindingContext as RecordListViewModel)?.Items?.FirstOrDefault()?.TableViewFields()?.ToList();
            if ((f == null) || (delta == 0) || (fields == null))
                return;
            // Splitters are removed while the geometry changes and are added back after the scroll
            // if HeaderExpandable is still set.
            addRemoveSplitters(false);
            // A field not found among those fields changes no sizes, but the sizes are still
            // stored and the table is still relaid.
            var i = fields.IndexOf(f);
            if (i >= 0)
            {
                // A resize that would drop the column below minColListfieldWidth is ignored
                // entirely, so nothing is stored or redrawn.
                if (cellSizes[i].Width + delta < minColListfieldWidth)
                    return;
                // Example in LTR: resizing column 1 by +20 widens column 1 by 20 and moves columns
                // 2 and later right by 20; in RTL the columns before it, which sit to its right,
                // move instead.
                for (var j = 0; (j >= 0) && (j < columnSizes.Length); j++)
                {
                    var currentSize = cellSizes[j];
                    var newWidth = (i == j) ? (currentSize.Width + delta) : currentSize.Width;
                    var xChange = (Translate.RTL && (i > j)) || (!Translate.RTL && (i < j)) ? delta : 0;
                    cellSizes[j] = new Rectangle(currentSize.X + xChange, currentSize.Y, newWidth, currentSize.Height);

                    var size = columnSizes[j];
                    columnSizes[j] = new Rectangle(size.X + xChange, size.Y, newWidth, size.Height);
                }
            }
            // Recomputed from the adjusted column widths plus widthSpace per column.
            viewWidth = calculateTableWidth(columnSizes?.Select(s => s.Width).ToArray(), widthSpace);
            HasFastLayouts = false;
            var rec = BindingContext as RecordListViewModel;
            // Stores the row rectangles so the widths survive a rebuild; initTableColumnSizes
            // reads them back on the next table entry.
            rec.StoreSizes(cellSizes, widthSpace);
            // The existing table height is reused and the header redrawn so its titles match the
            // new column widths.
            layoutTableModeList(ViewWidth, tableViewLayout.HeightRequest, true);
            // Rebuilding the items recreates the rows so every cell picks up the new cellSizes.
            rec.QuickRebuild();
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The scroll runs on the main thread after the relayout, when the new table width
                // is known.
                await horizontalScroll.ScrollToAsync(horizontalScroll.ScrollX + delta, horizontalScroll.ScrollY, false);
                if (HeaderExpandable)
                    addRemoveSplitters(true);
            });
        }

        /// <summary>
        /// Reports whether a resize by delta keeps the column at or above the minimum width;
        /// missing data or a zero delta counts as allowed.
        /// </summary>
        internal bool CanResizeCell(Field f, double delta)
        {
            // Mirrors the guard in ResizeCell, so a caller can check a drag step before applying
            // it.
            var fields = (BindingContext as RecordListViewModel)?.Items?.FirstOrDefault()?.TableViewFields()?.ToList();
            if ((f == null) || (delta == 0) || (fields == null))
                return true;
            var i = fields.IndexOf(f);
            if ((i >= 0) && ((cellSizes[i].Width + delta) < minColListfieldWidth))
                return false;
            return true;
        }

        internal double fontSize
        {
            get { return Theme.ListCellViewFontSize; }
        }

        internal double ViewWidth { get { return viewWidth; } }
        /// <summary>
        /// Zeroed whenever the cached cell layouts are reset.
        /// </summary>
        internal int CustomRowCellHeight { get; set; }

        /// <summary>
        /// Item template factory for table rows; each cell it creates is also kept in tableCells.
        /// </summary>
        public ViewCell GetTableCell()
        {
            var cell = new TableModeCell(this);
            addTableCell(cell);
            return cell;
        }
        /// <summary>
        /// Assumes table mode has created tableViewLayout; it returns null only when that layout
        /// has no TableModeViewHeader child.
        /// </summary>
        public TableModeViewHeader GetHeader()
        {
            return tableViewLayout.Children.FirstOrDefault((ch) => ch is TableModeViewHeader) as TableModeViewHeader;
        }

        internal void HideSplitters()
        {
            var rec = BindingContext as RecordListViewModel;
            if (rec != null)
                rec.HideSplitters();
        }

        /// <summary>
        /// Splitters live in their own layout over the header, offset by the horizontal scroll
        /// (negated in RTL); each sits at its column's right edge, or left edge in RTL.
        /// </summary>
        protected void addRemoveSplitters(bool add)
        {
            // One splitters layout is created lazily and reused across add and remove calls.
            if (splittersLayout == null)
                splittersLayout = new TableModeLayout();
            // Snapshot of the current splitters, used only by the remove branch.
            var oldSplitters = splittersLayout?.Children.Where(ch => ch is Splitter)?.Cast<Splitter>()?.ToList();
            var fields = (BindingContext as RecordListViewModel)?.Items?.FirstOrDefault()?.TableViewFields()?.ToList();
            var xStart = 0d;
            if (add)
            {
                // Existing splitters are reused by index; new ones are created only for columns
                // beyond the current child count.
                var count = splittersLayout.Children.Count;
                for (var i = 0; i < columnSizes.Length; i++)
                {
                    var r = columnSizes[i];
                    var f = ((fields != null) && (fields.Count > i)) ? fields[i] : null;
                    var s = (i >= count) ? null : splittersLayout.Children[i] as Splitter;
                    if (s == null)
                    {
                        // Each new splitter is bound to its field and starts visible only when
                        // that field has no stored table size; the visibility of reused splitters
                        // is not changed here.
                        s = new Splitter(splittersLayout, r.Height) { WidthRequest = SplitterWidth, BindingContext = f };
                        s.IsVisible = (f != null) && !(BindingContext as RecordListViewModel).FieldHasTableModeSize(f.ColumnName);
                        splittersLayout.Children.Add(s);
                    }
                    // In LTR a splitter sits at the column's right edge, for example x=101, width
                    // 98 and splitter 19.6 give 179.4; in RTL it sits at the column's x.
                    xStart = r.X + (Translate.RTL ? 0 : r.Width - SplitterWidth);
                    CustomLayout.SetLayoutBounds(s, new Rectangle(xStart, 0, SplitterWidth, r.Height));
                }
                if (splittersLayout.WidthRequest != ViewWidth)
                    splittersLayout.WidthRequest = ViewWidth;
                if (splittersLayout.HeightRequest != HeaderHeight)
                    splittersLayout.HeightRequest = HeaderHeight;
                // The vertical position of the scroll view in mainLayout, so the splitters overlay
                // the header row.
                var y = CustomLayout.GetLayoutBounds(horizontalScroll).Y;
                xStart = horizontalScroll.ScrollX;
                if (Translate.RTL)
                    xStart = -xStart;
                var h = GetHeader();
                if (h != null)
                    xStart += CustomLayout.GetLayoutBounds(h).X;
                CustomLayout.SetLayoutBounds(splittersLayout, new Rectangle(xStart, y, ViewWidth, HeaderHeight));
                // The splitters layout lives in mainLayout, not in the scroll content, so it does
                // not move with horizontal scrolling; the scrolled handler hides the splitters
                // instead.
                if (!mainLayout.Children.Contains(splittersLayout))
                    mainLayout.Children.Add(splittersLayout);
            }
            else if ((oldSplitters != null) && (oldSplitters.Count > 0))
            {
                // Removal only happens when splitters exist; the layout itself is kept for the
                // next add.
                if (mainLayout.Children.Contains(splittersLayout))
                    mainLayout.Children.Remove(splittersLayout);
                foreach (var s in oldSplitters)
                {
                    splittersLayout.Children.Remove(s);
                    // Removed splitters are unbound from their fields.
                    s.BindingContext = null;
                }
            }
        }
        /// <summary>
        /// Title and lines-count changes force a full relayout, the latter only after a first size
        /// exists; the reset flag is cleared once handled.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            // The base page handles the change first.
            base.OnPropertyChanged(propertyName);
            if (BindingContext != null)
            {
                // A title change always relayouts; a lines-count title change only after a real
                // size exists, because before that LayoutChildren will run anyway.
                if (propertyName.Equals(Xamarin.Forms.Page.TitleProperty.PropertyName) ||
                    ((propertyName.Equals(LinesCountTitleProperty.PropertyName)) && (prevHeight > 0) && (prevWidth > 0)))
                {
                    relayoutListView(false);
                }
            }
            var rec = BindingContext as RecordListViewModel;
            if (rec != null)
            {
                // The reset path also refreshes the text bars, and the view model flag is cleared
                // so the same request is handled once.
                if (propertyName.Equals(ResetTitlebarProperty.PropertyName) && rec.ResetTitleBar)
                {
                    relayoutListView(true);
                    rec.ResetTitleBar = false;
                }

            }
        }
        /// <summary>
        /// Bound to the view model's LinesCountTitle; changes reach this page through
        /// OnPropertyChanged.
        /// </summary>
        public static BindableProperty LinesCountTitleProperty = BindableProperty.Create(propertyName: "LinesCountTitle", returnType: typeof(string), declaringType: typeof(RecordListView), defaultValue: null, defaultBindingMode: BindingMode.TwoWay);
        public string LinesCountTitle { get { return (string)GetValue(LinesCountTitleProperty); } set { SetValue(LinesCountTitleProperty, value); } }
        public static BindableProperty ResetTitlebarProperty = BindableProperty.Create(propertyName: "ResetTitlebar", returnType: typeof(bool), declaringType: typeof(RecordListView), defaultValue: null, defaultBindingMode: BindingMode.TwoWay);
        public bool ResetTitlebar { get { return (bool)GetValue(ResetTitlebarProperty); } set { SetValue(ResetTitlebarProperty, value); } }
        /// <summary>
        /// Setting both sizes to -1 makes the next LayoutChildren run as a first-time layout.
        /// </summary>
        private void relayoutListView(bool reset = false)
        {
            // -1 differs from any real size, so LayoutChildren passes its unchanged-size check and
            // treats the pass as first-time.
            prevHeight = prevWidth = -1;
            RelayoutContentPage = true;
            // Keeps the cached cell layouts for the forced pass; resetFastLayoutsForCatalog clears
            // this flag after one use.
            DoNotResetFastLayouts = true;
            if (reset)
                updateTextBars(reset);
            // Requests a layout, which reaches LayoutChildren with the current page size.
            this.ForceLayout();
        }

        /// <summary>
        /// Every subscription is removed first so repeated calls never register the same handler
        /// twice.
        /// </summary>
        private void addRemoveUpdateItemsEvent(bool add = false)
        {
            MessagingCenter.Unsubscribe<RecordListViewModel>(this, "UpdateVisibleRecordsMessage");
            if (add)
            {
                MessagingCenter.Subscribe<RecordListViewModel>(this, "UpdateVisibleRecordsMessage", (sender) =>
                {
                    // Cells are redrawn only for the bound model, but the title-bar check and
                    // delayed scroll below run for any sender.
                    if (sender == this.BindingContext)
                    {
                        UpdateVisibleCells();
                    }
                    // When the title bar's icon stack binding had to be reset, the whole page is
                    // relaid.
                    if (titleBar.resetIconStackBinding())
                        relayoutListView();
                    Task.Run(async () =>
                    {
                        // The short delay lets the redraw finish before ScrollToLastEditedItem
                        // looks for the record.
                        await Task.Delay(200);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ScrollToLastEditedItem();
                        });
                    });
                });
            }
        }

        private void addFocusOnSearchEvent(bool add = false)
        {
            // Same unsubscribe-then-subscribe pattern as addRemoveUpdateItemsEvent.
            MessagingCenter.Unsubscribe<RecordListViewModel>(this, "FocusOnSearchMessage");
            if (add)
            {
                MessagingCenter.Subscribe<RecordListViewModel>(this, "FocusOnSearchMessage", (sender) =>
                {
                    // The entry focus is set on the main thread; the message is not filtered by
                    // sender.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (searchView != null)
                            searchView.SearchEntryFocus();
                    });
                });
            }
        }
        /// <summary>
        /// Sent with an object sender, so any sender triggers the resize, not only the bound view
        /// model.
        /// </summary>
        internal const string UpdateCountLinesMessage = "UpdateCountLinesMessage";
        private void addRemoveUpdateCountLineSize(bool add = false)
        {
            MessagingCenter.Unsubscribe<object>(this, UpdateCountLinesMessage);
            if (add)
            {
                // Waits 200 ms, then relays out with the size captured before relayoutListView
                // cleared it.
                MessagingCenter.Subscribe<object>(this, UpdateCountLinesMessage, (sender) =>
                {
                    Task.Run(async () =>
                    {
                        await Task.Delay(200);
                        Device.BeginInvokeOnMainThread(() =>
                            {
                                // The sizes are read before relayoutListView sets them to -1, so
                                // the explicit LayoutChildren call runs as a first-time pass with
                                // the real width and height.
                                var pw = prevWidth;
                                var ph = prevHeight;
                                linesCountBar.ResetSize();
                                relayoutListView();
                                this.LayoutChildren(0, 0, pw, ph);
                            });

                    });
                });
            }
        }

        /// <summary>
        /// Only visible cells that are ListCell instances are redrawn; others and off-screen cells
        /// are skipped.
        /// </summary>
        private void UpdateVisibleCells()
        {
            if (listview?.VisibleCells != null)
                foreach (var l in listview.VisibleCells)
                    (l as ListCell)?.RedrawCell();
        }

        /// <summary>
        /// Set while LayoutChildren and addRemoveListAndCarousel change children, so nested layout
        /// calls return immediately.
        /// </summary>
        private bool recursion = false;
        bool firstAppear = true;
        protected PageToolbar secondaryPageToolbar;
        protected PageToolbar thirdPageToolbar;
        /// <summary>
        /// While true, RemoveSwipes ignores requests; set during design mode and through
        /// IgnoreSwipesRemove.
        /// </summary>
        bool ignoreSwipeRemoves;
        protected bool firstLayout = true;

        /// <summary>
        /// Back closes, in order: design mode, multiple selection, splitters, then search or
        /// swipes; each consumed press returns true.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            var rec = BindingContext as RecordListViewModel;
            // With no view model the press is consumed and nothing else happens.
            if (rec == null)
                return true;
            if (rec.DesignModeEnabled)
            {
                rec.DesignCancelCommand.Execute(null);
                return true;
            }
            if (CancelMultipleSelection())
                return true;
            // Open splitters are closed before search or swipes are considered.
            if (IsTableMode && (splittersLayout != null) && mainLayout.Children.Contains(splittersLayout))
            {
                addRemoveSplitters(false);
                return true;
            }
            var listSwipe = listview?.Swiped ?? false;
            if ((rec != null) && (rec.IsSearchVisible || listSwipe))
            {
                // If a popup was open, removing it consumes the press; only when there was none
                // are swipes removed and search hidden.
                if (!App.INSTANCE.RemovePopup())
                {
                    if (listSwipe)
                        RemoveSwipes();
                    rec.HideSearchCommand.Execute(null);
                }
                return true;
            }
            // Nothing to close on this page, so the base page handles the press.
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Returns true only when multiple selection was on and a view model was bound to cancel
        /// it.
        /// </summary>
        internal bool CancelMultipleSelection()
        {
            if (MultipleSelection)
            {
                var rec = BindingContext as RecordListViewModel;
                if (rec != null)
                {
                    rec.CancelMultipleSelection();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This page has no special back action.
        /// </summary>
        protected override bool BackButtonSpecialAction()
        {
            return false;
        }
        /// <summary>
        /// Acts only when the current page is a record list and no popup page is shown.
        /// </summary>
        public static void RemoveSwipesInCurrentList()
        {
            var list = App.INSTANCE.CurrentPage as RecordListView;
            if ((App.INSTANCE.popupPage == null) && (list != null))
                list?.RemoveSwipes();
        }
        public void RemoveSwipes()
        {
            // Swipes stay while ignoreSwipeRemoves is set.
            if (!ignoreSwipeRemoves)
                listview?.RemoveSwipes();
        }
        public bool Swiped { get { return listview?.Swiped ?? false; } }
        public SwipeState SwipeState { get { return listview == null ? SwipeState.None : listview.SwipeState; } }
        public void IgnoreSwipesRemove(bool ignore)
        {
            ignoreSwipeRemoves = ignore;
        }

        /// <summary>
        /// Design-mode toggling: on exit it removes drag menus and swipes; page toolbars are hidden
        /// while designing and restored afterwards. Errors are logged and swipe removal is
        /// re-enabled.
        /// </summary>
        protected override void addRemoveDesignModeChanges(bool add)
        {
            MessagingCenter.Unsubscribe<RecordListViewModel>(this, "ListDesignModeActionMessage");
            if (add)
            {
                MessagingCenter.Subscribe<RecordListViewModel>(this, "ListDesignModeActionMessage", (sender) =>
                {
                    try
                    {
                        // Only messages from the bound view model are handled.
                        if ((sender == null) || (sender != BindingContext))
                            return;
                        var rec = BindingContext as RecordListViewModel;
                        HasFastLayouts = false;
                        // Off Android the list's cached cells are disposed so the next relayout
                        // rebuilds them for the new design state.
                        if (Device.RuntimePlatform != Device.Android)
                            listview.disposeAllLists();
                        // Leaving design mode removes drag menus and open swipes and re-enables
                        // swipe removal.
                        if ((rec != null) && !rec.DesignModeEnabled)
                        {
                            rec.DisposeDesignCells = false;
                            ContentPage.DesignRemoveDragMenu();
                            RemoveSwipes();
                            ignoreSwipeRemoves = false;
                        }
                        DisplayDesignFloatButton(false, false);
                        addDesignViews();
                        // Cached cell layouts are cleared because design mode changes row heights
                        // through designBoxExtra.
                        ResetFastLayouts();
                        if (this is CatalogListView)
                        {
                            var cat = this as CatalogListView;
                            // The catalog OK/Cancel bar is hidden while designing and shown again
                            // afterwards.
                            if (cat?.okCancelBar != null)
                                cat.okCancelBar.IsVisible = !rec.DesignModeEnabled;
                        }
                        if ((rec != null) && rec.DesignModeEnabled)
                        {
                            removeAllPageToolbars();
                            ContentPage.DesignRemoveDragMenu();
                        }
                        else addRemovePageToolbar();
                        // A reset relayout that also refreshes the title and lines-count bars.
                        relayoutListView(true);
                        // Swipe removal stays suppressed for as long as design mode is on.
                        ignoreSwipeRemoves = (rec != null) && rec.DesignModeEnabled;
                    }
                    catch (Exception ex)
                    {
                        Logger.AddErrorToLog(ex);
                        ignoreSwipeRemoves = false;
                    }
                });
            }
        }

        /// <summary>
        /// Adds or removes design overlays to match DesignModeEnabled; the OK/Cancel bar takes its
        /// height from the bottom of the list.
        /// </summary>
        protected override void addDesignViews()
        {
            // The base page's design views are handled first.
            base.addDesignViews();
            var rec = BindingContext as RecordListViewModel;
            if (rec != null)
            {
                var content = Content as CustomLayout;
                if (content != null)
                {
                    // Entering design mode puts the design OK/Cancel bar at the bottom using the
                    // last layout size and shortens the list by the bar height.
                    if (rec.DesignModeEnabled && !content.Children.Contains(okCnacelDesignButtons))
                    {
                        okCnacelDesignButtons.WidthRequest = prevWidth;
                        CustomLayout.SetLayoutBounds(okCnacelDesignButtons, new Rectangle(0, prevHeight - okCnacelDesignButtons.HeightRequest, okCnacelDesignButtons.WidthRequest, okCnacelDesignButtons.HeightRequest));
                        var oldRect = CustomLayout.GetLayoutBounds(listview);
                        oldRect.Height -= okCnacelDesignButtons.HeightRequest;
                        CustomLayout.SetLayoutBounds(listview, oldRect);
                        content.Children.Add(okCnacelDesignButtons);
                    }
                    else if (!rec.DesignModeEnabled && content.Children.Contains(okCnacelDesignButtons))
                    {
                        // Leaving design mode returns the bar's height to the list and drops the
                        // bar reference after removing it.
                        var oldRect = CustomLayout.GetLayoutBounds(listview);
                        oldRect.Height += okCnacelDesignButtons.HeightRequest;
                        CustomLayout.SetLayoutBounds(listview, oldRect);
                        content.Children.Remove(okCnacelDesignButtons);
                        okCnacelDesignButtons = null;
                    }
                    var childView = ChildView as CustomLayout;
                    if (childView != null)
                    {
                        if (rec.DesignModeEnabled)
                        {
                            var rl = rec.Items?.FirstOrDefault();
                            // Labels are filled again only when they are bound to a different
                            // context than this page.
                            if ((rl != null) && (designLabelsScroll.BindingContext != this.BindingContext))
                            {
                                designLabelsScroll.UpdateBindingContext(this.BindingContext as RecordListViewModel);
                                // max ends up as the number of fields flagged to show in design
                                // mode; the ordering does not change the count.
                                var max = rl.ListFields.Where(f => f.ToShowInDesignMode).OrderByDescending(f => f.ToShow).ThenBy(f => f.Line).ThenBy(f => f.ColumnNumber).ThenBy(f => f.OrderInLine).Count();
                                designLabelsScroll.AddContentLabels(rl, max, true);
                            }
                            if (!childView.Children.Contains(designLabelsScroll))
                                childView.Children.Add(designLabelsScroll);
                        }
                        else if (!rec.DesignModeEnabled && childView.Children.Contains(designLabelsScroll))
                        {
                            childView.Children.Remove(designLabelsScroll);
                            // The labels scroll is disposed when design mode ends.
                            designLabelsScroll.Dispose();
                        }
                        // The commands scroll is removed when design mode ends but is not added
                        // here on entry.
                        if (!rec.DesignModeEnabled && childView.Children.Contains(designCommandsScroll))
                        {
                            childView.Children.Remove(designCommandsScroll);
                            designCommandsScroll.RemoveFromParent(childView);
                        }
                        // Each cell border is added when designing and removed otherwise; their
                        // visibility is also bound to DesignModeEnabled.
                        if (rec.DesignModeEnabled && !childView.Children.Contains(designCellBorderLeft))
                            childView.Children.Add(designCellBorderLeft);
                        else if (!rec.DesignModeEnabled && childView.Children.Contains(designCellBorderLeft))
                            childView.Children.Remove(designCellBorderLeft);
                        if (rec.DesignModeEnabled && !childView.Children.Contains(designCellBorderRight))
                            childView.Children.Add(designCellBorderRight);
                        else if (!rec.DesignModeEnabled && childView.Children.Contains(designCellBorderRight))
                            childView.Children.Remove(designCellBorderRight);
                        if (rec.DesignModeEnabled && !childView.Children.Contains(designCellBorderBottom))
                            childView.Children.Add(designCellBorderBottom);
                        else if (!rec.DesignModeEnabled && childView.Children.Contains(designCellBorderBottom))
                            childView.Children.Remove(designCellBorderBottom);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the design OK/Cancel bar to the bottom of the current page size on later layout
        /// passes; does nothing outside design mode.
        /// </summary>
        private void layoutOkCancelBar()
        {
            var rec = (BindingContext as RecordListViewModel);
            if (rec != null && rec.DesignModeEnabled)
            {
                var content = Content as CustomLayout;
                if ((content != null) && content.Children.Contains(okCnacelDesignButtons))
                {
                    okCnacelDesignButtons.WidthRequest = prevWidth;
                    CustomLayout.SetLayoutBounds(okCnacelDesignButtons, new Rectangle(0, prevHeight - okCnacelDesignButtons.HeightRequest, okCnacelDesignButtons.WidthRequest, okCnacelDesignButtons.HeightRequest));
                }
            }
        }
        public RecordListView()
        {
            // The list does not exist until initView creates it, so handlers that run during the
            // bindings below find no list and return early.
            listview = null;
            // Each binding names a view-model property; the change handlers on these bindable
            // properties are what react to view-model updates.
            this.SetBinding(HasToolbarProperty, "ShowToolbar");
            this.SetBinding(IsGalleryModeProperty, "IsGalleryMode");
            this.SetBinding(CellsInRowProperty, "CellsInRow");
            this.SetBinding(GalleryImageStateProperty, "GalleryImageState");
            this.SetBinding(LinesCountTitleProperty, "LinesCountTitle");
            this.SetBinding(ResetTitlebarProperty, "ResetTitleBar");
            this.SetBinding(MultipleSelectionProperty, "MultipleSelection");
            this.SetBinding(IsTableModeProperty, "IsTableMode");
            this.SetBinding(HeaderExpandableProperty, "HeaderExpandable");
            // Message subscriptions are made before the views exist; their handlers check the
            // sender and binding context before acting.
            addRemoveEvents(true);
            initView();
        }

        /// <summary>
        /// The condition holds for any instance, so initView always applies the reduced title and
        /// lines-count sizes.
        /// </summary>
        private bool reduceTitles { get { return this != null; } }
        private void initView()
        {
            // Children are added in the order layoutChildrenViews stacks them: search, calendar
            // bar, title, lines count, categories path, page toolbar, upper box, list.
            mainLayout = new CustomLayout();
            searchView = new SearchView();
            searchView.SetBinding(IsVisibleProperty, "IsSearchVisible");
            mainLayout.Children.Add(searchView);
            titleBar = new TitleBar(true, false);
            // The title bar colour follows the view model's RecordStatus through the StatusToColor
            // converter, with this page as converter parameter.
            titleBar.SetBinding(VisualElement.BackgroundColorProperty, new Binding("RecordStatus", converter: StatusToColor, converterParameter: this));
            linesCountBar = new LinesCountBar();
            if (reduceTitles)
            {
                // Title bar gets half a toolbar bar height and the lines-count bar 30 percent of
                // it.
                titleBar.SetManualSize(ToolbarView.BarHeight * 0.5);
                linesCountBar.SetManualSize(ToolbarView.BarHeight * 0.3);
                toolbarView.SetTitleSize(titleBar.TitleSize);
            }
            mainLayout.Children.Add(calendarBar = createCalendarBar());
            mainLayout.Children.Add(titleBar);
            mainLayout.Children.Add(linesCountBar);
            mainLayout.Children.Add(pathView = new CategoriesPathView());
            listCreatePageToolbar();
            mainLayout.Children.Add(upperBox = new BoxView { BackgroundColor = Color.Transparent });
            mainLayout.Children.Add(listview = createListView());
            createDesignViews();
            // The floating buttons are not added to mainLayout here; their layout methods add them
            // to the page content when they are positioned.
            filterButton = createFilterButton();
            scrollToTopButton = createScrollToTopButton(true);
            scrollToBottomButton = createScrollToTopButton(false);
            ChildView = mainLayout;
            // Items is bound after the list exists, so ListItemsChanged can push the first items
            // into it.
            this.SetBinding(ListItemsProperty, "Items");
            this.SetBinding(Xamarin.Forms.Page.TitleProperty, "Title");
        }

        /// <summary>
        /// Filter button icon, command and visibility all come from the view model.
        /// </summary>
        private FloatingButton createFilterButton()
        {
            var f = createFloatingButton();
            f.SetBinding(FloatingButton.IconNameProperty, "FilterIconName");
            f.SetBinding(FloatingButton.CommandProperty, "FilterCommand");
            f.SetBinding(IsVisibleProperty, "IsFilterVisible");
            return f;
        }
        /// <summary>
        /// Scroll buttons are half transparent and use a local command, so scrolling needs no
        /// view-model command.
        /// </summary>
        private FloatingButton createScrollToTopButton(bool up)
        {
            var f = createFloatingButton();
            f.Opacity = 0.5;
            f.SetBinding(FloatingButton.IconNameProperty, up ? "ScrollToTopIcon" : "ScrollToBottomIcon");
            f.Command = new Xamarin.Forms.Command(() => { scrollToEdge(up); });
            f.SetBinding(IsVisibleProperty, up ? "IsScrollToTopVisible" : "IsScrollToBottomVisible");
            return f;
        }

        /// <summary>
        /// The filter and scroll buttons are added to the base list of floating buttons that do not
        /// expand.
        /// </summary>
        protected override List<View> nonExpandableFloatingButtons()
        {
            var nonExpandableButtons = base.nonExpandableFloatingButtons();
            if (filterButton != null)
                nonExpandableButtons.Add(filterButton);
            if (scrollToTopButton != null)
                nonExpandableButtons.Add(scrollToTopButton);
            if (scrollToBottomButton != null)
                nonExpandableButtons.Add(scrollToBottomButton);
            return nonExpandableButtons;
        }

        /// <summary>
        /// Scrolling to the bottom targets the last index, or 0 on an empty list.
        /// </summary>
        private void scrollToEdge(bool up)
        {
            var rec = BindingContext as RecordListViewModel;
            if (rec != null)
            {
                if (up)
                    scrollToPosition(0, true);
                else
                {
                    // For example 10 items give index 9; no items give 0, which scrollToPosition
                    // ignores without force.
                    var maxItem = (rec.Items != null) ? rec.Items.Count - 1 : 0;
                    maxItem = maxItem > 0 ? maxItem : 0;
                    scrollToPosition(maxItem, false);
                }
                // The view model disables the scroll buttons after each use.
                rec.DisableScrollListButtons();
            }
        }

        /// <summary>
        /// Up and down scroll buttons sit near the bottom, the up one 1.3 button heights higher;
        /// catalog lists with bottom buttons raise both by 0.75 bar height. They are removed when
        /// the view model hides them.
        /// </summary>
        private void layoutScrollButtons(double width, double height, bool up)
        {
            var childView = ChildView as CustomLayout;
            if (childView == null)
                return;
            var button = up ? scrollToTopButton : scrollToBottomButton;
            // Without a view model the buttons count as hidden and are removed.
            var visible = (BindingContext as RecordListViewModel)?.ScrollButtonsShouldBeVisible ?? false;
            if (!visible)
            {
                if (childView.Children.Contains(button))
                    childView.Children.Remove(button);
                return;
            }
            // The y position starts from the bottom, one button height times floatButtonMult above
            // it.
            var add = height - (button.HeightRequest * floatButtonMult);
            if (this is CatalogListView && (int)OkCancelBar.OkCancelButtonsPosition == (int)ViewPosition.Bottom)
                add -= ToolbarView.BarHeight * 0.75;
            if (up & visible)
                add -= (button.HeightRequest * 1.3);
            // In RTL the buttons sit at the right side, otherwise half a button width from the
            // left edge.
            var x = Translate.RTL ? width - (button.WidthRequest * floatButtonMult) : button.WidthRequest / 2;
            CustomLayout.SetLayoutBounds(button, new Rectangle(x, add, button.WidthRequest, button.HeightRequest));
            if (!childView.Children.Contains(button))
                childView.Children.Add(button);
        }

        /// <summary>
        /// Floating buttons are as large as the toolbar bar, with icons at 80 percent of that size.
        /// </summary>
        public static double FloatingButtonSize { get { return ToolbarView.BarHeight; } }
        private FloatingButton createFloatingButton()
        {
            var size = FloatingButtonSize;
            return new FloatingButton() { HeightRequest = size, WidthRequest = size, IconSize = (int)(size * 0.8), BackgroundIndex = 0, TintColor = Theme.FloatingButtonTintColorStr };
        }

        /// <summary>
        /// Calendar navigation: OK moves a week forward, Next a day forward, New picks a date, Prev
        /// a day back and Cancel a week back; the bar is visible only in calendar mode.
        /// </summary>
        private OkCancelBar createCalendarBar()
        {
            var bar = new OkCancelBar() { Mode = OkCancelMode.Calendar };
            bar.OkButton.SetBinding(Button.CommandProperty, "PlusWeekCommand");
            bar.NextButton.SetBinding(Button.CommandProperty, "PlusDayCommand");
            bar.NewButton.SetBinding(Button.CommandProperty, "ChooseDateCommand");
            bar.PrevButton.SetBinding(Button.CommandProperty, "MinusDayCommand");
            bar.CancelButton.SetBinding(Button.CommandProperty, "MinusWeekCommand");
            bar.SetBinding(IsVisibleProperty, "IsCalendarMode");
            return bar;
        }

        /// <summary>
        /// Child lists are rebound before base processing; the carousel is unbound and rebuilt from
        /// the items off Android.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            // The list gets the new context before the base page processes the change, and the
            // carousel is unbound.
            if (listview != null)
                listview.BindingContext = BindingContext;
            if (carouselView != null)
                carouselView.BindingContext = null;
            var rec = BindingContext as RecordListViewModel;
            // A model that starts outside table mode is not given the Android first-change
            // shortcut in updateAfterModeChanged.
            if ((rec != null) && !rec.IsTableMode)
                firstTimeModeChange = false;
            // The carousel is added or removed before the base page handles the new context.
            addRemoveListAndCarousel();
            base.OnBindingContextChanged();
            if (BindingContext != null)
            {
                updateUpperBox();
                recalculateRowHeight();
            }
            // Off Android a carousel without items is filled from the view model, skipping the RTL
            // scroll because ignoreScrolling is true.
            if ((rec != null) && (Device.RuntimePlatform != Device.Android) && IsCarouselMode && (carouselView.ItemsSource == null))
                setListItems(rec.Items, true);
            updatePathView();
            updatePageToolbarBindings();
        }
        /// <summary>
        /// The path view is shown only for a non-empty categories path and is bound to a copy of
        /// that list.
        /// </summary>
        private void updatePathView()
        {
            if (pathView == null)
                return;
            var rec = BindingContext as RecordListViewModel;
            var value = (rec != null) && (rec.CategoriesPathList != null) && (rec.CategoriesPathList.Count > 0);
            pathView.IsVisible = value;
            pathView.BindingContext = value ? new List<object>(rec.CategoriesPathList) : null;
        }

        /// <summary>
        /// The list gets the fixed table height in table mode; the returned value is whatever
        /// RowCellHeight computed.
        /// </summary>
        protected virtual double recalculateRowHeight()
        {
            var res = RowCellHeight(BindingContext as RecordListViewModel);
            if (IsTableMode && (listview != null))
                listview.RowHeight = (int)TableModeCellHeight;
            else if (listview != null)
                listview.RowHeight = res;
            return res;
        }

        protected virtual int calculateRowCellHeightWithoutImageSize(RecordListViewModel rec, double additionalHeight = 0)
        {
            if ((rec == null) || (rec.RecList == null))
                return 0;
            // Highest line number used by the bound list's fields.
            var max = rec.GetMaxRowNumber();
            var factor = ListCell.CalculateFactor(CellsInRow);
            var val = ((max > 0) ? (max - 1) : 0) * (Theme.ListCellViewLineHeightSize / factor) + Theme.ListCellViewFirstLineHeightSize / factor;
            recalculateSidePadding();
            var addSidePadding = IsGalleryMode ? 0 : SidePadding;
            // Adds the design box strip, side padding outside gallery mode and double inner
            // padding outside the view model's gallery mode; images are left out, which
            // calculateStripImageSize needs.
            return (int)(designBoxExtra(max) + val + addSidePadding + Theme.ListInnerPadding * (rec.IsGalleryMode ? 0 : 2));
        }

        /// <summary>
        /// For example a 12 minimum padding with a 1 border width gives 12/2-1 = 5 using integer
        /// division.
        /// </summary>
        private void recalculateSidePadding()
        {
            SidePadding = (int)(MinimumSidePadding / 2 - ListCell.BorderWidth);
        }

        /// <summary>
        /// Row height: carousel uses the free screen height and table mode a fixed height;
        /// otherwise the first line plus (rows-1) further lines scaled by the cells-per-row factor,
        /// at least the side image height, plus padding and any top image.
        /// </summary>
        public virtual int RowCellHeight(RecordListViewModel rec, double additionalHeight = 0)
        {
            // No view model or record list gives 0.
            if ((rec == null) || (rec.RecList == null))
                return 0;
            if (IsCarouselMode)
                return calculateCarouselHeight();
            if (IsTableMode)
                return (int)TableModeCellHeight;
            // Same text height as calculateRowCellHeightWithoutImageSize.
            var max = rec.GetMaxRowNumber();
            var factor = ListCell.CalculateFactor(CellsInRow);
            var val = ((max > 0) ? (max - 1) : 0) * Theme.ListCellViewLineHeightSize / factor + Theme.ListCellViewFirstLineHeightSize / factor;
            // A side image makes the row at least as tall as the image minus additionalHeight.
            val = Math.Max(val, (rec.GalleryImageState == GalleryViewMode.ImageOnSide) ? GalleryModeImageSize - additionalHeight : 0);
            recalculateSidePadding();
            var addSidePadding = IsGalleryMode ? 0 : SidePadding;
            // An image above the text adds its whole height to the row.
            var imageAddition = (rec.GalleryImageState == GalleryViewMode.ImageUp) ? GalleryModeImageSize : 0;
            // In design mode designBoxExtra replaces the inner padding instead of adding to it.
            var answer = (int)((isDesignMode ? designBoxExtra(max) : Theme.ListInnerPadding * (rec.IsGalleryMode ? 0 : 2)) + val + addSidePadding + imageAddition);
            answer = reduceIOSLandscapeToolbarHeight(answer);
            return answer;
        }

        /// <summary>
        /// In design mode each row gets an extra box strip, for example 3 rows add (3+1)*15 = 60.
        /// </summary>
        private double designBoxExtra(int maxRows)
        {
            // No extra height outside design mode or with no lines.
            return (isDesignMode && (maxRows > 0)) ? (maxRows + 1) * 15 : 0;
        }

        /// <summary>
        /// Carousel fills the screen below the fixed children, the toolbar (omitted while search is
        /// visible) and the status bar.
        /// </summary>
        private int calculateCarouselHeight()
        {
            // Heights of the fixed children only, using the same filter as
            // calculateNotListItemsHeight.
            var used = mainLayout?.Children?.Select(ch => isCalculatedChild(ch) ? ch.HeightRequest : 0)?.Sum();
            var toolbarHeight = ((BindingContext as RecordListViewModel)?.IsSearchVisible ?? false) ? 0 : Toolbar.HeightRequest;
            // Example: screen 800, fixed children 150, toolbar 56 and status bar 24 give 570.
            return (int)(DependencyService.Get<ISystemMethods>().ScreenHeight - (used.HasValue ? (int)(used.Value) : 0) - toolbarHeight - ToolbarView.StatusBarHeight);
        }

        /// <summary>
        /// Only iOS carousel mode in landscape on OS 11 or later loses one default toolbar size.
        /// </summary>
        private int reduceIOSLandscapeToolbarHeight(int ans)
        {
            var systemMethods = DependencyService.Get<ISystemMethods>();
            // The reduction applies only when every listed condition holds; all other cases return
            // the height unchanged.
            var addition = (IsCarouselMode && (Device.RuntimePlatform == Device.iOS) && !systemMethods.OrientationPortrait && systemMethods.CheckOSVersion(11, 0)) ? (int)ToolbarView.DefaultSize : 0;
            return ans - addition;
        }
        /// <summary>
        /// 0 means no layout yet or a reset screen size, -1 a forced first-time layout, and any
        /// other value the size of the last completed pass.
        /// </summary>
        protected double prevWidth { get; set; }
        protected double prevHeight { get; set; }
        protected bool prevHasToolbar { get; set; }

        /// <summary>
        /// After the base reset, the zeroed sizes force the next LayoutChildren to run in full, and
        /// the toolbar and cells are resized to the screen width right away.
        /// </summary>
        internal override void ResetPageSize()
        {
            base.ResetPageSize();
            prevWidth = prevHeight = 0;
            toolbarView.WidthRequest = DependencyService.Get<ISystemMethods>().ScreenWidth;
            layoutLists(DependencyService.Get<ISystemMethods>().ScreenWidth, true);
        }

        /// <summary>
        /// Runs only when the size or toolbar presence changed since the last pass; setting
        /// prevWidth/prevHeight to -1 (relayoutListView) or 0 (ResetPageSize) forces a full pass,
        /// and -1 additionally marks it as a first-time layout that skips line-break recalculation.
        /// </summary>
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            var rec = BindingContext as RecordListViewModel;
            // Skips re-entrant calls, unchanged sizes with the same toolbar presence, and pages
            // without a view model.
            if (recursion || ((prevWidth == width) && (prevHeight == height) && (HasToolbar == prevHasToolbar)) || (rec == null))
                return;
            // A height-only change keeps cached cell layouts, since cell widths do not change.
            if (width == prevWidth)
                DoNotResetFastLayouts = true;
            // Captured at the start because the layout steps below may change listWasReset.
            var reset = listWasReset;
            resetFastLayoutsForCatalog();
            addRemoveListAndCarousel();
            // The recursion flag blocks re-entry while children are added, removed and measured
            // below, since those changes can trigger LayoutChildren again.
            recursion = true;
            // Width larger than height is passed as landscape.
            RecalculateScreenSizes(width > height);
            bool firstTimeLayout = prevWidth == -1;
            bool firstTimeForScreenSize = prevWidth == 0;
            // Line breaks are recalculated for real size changes but not for forced first-time
            // passes.
            if (!firstTimeLayout)
                rec?.RecalculateLineBreak();
            // Stored before updateLayouts so nested layout requests during this pass hit the
            // "unchanged" early return.
            prevWidth = width;
            prevHeight = height;
            prevHasToolbar = HasToolbar;
            // DoNotUpdateLayout suppresses CustomLayout updates while bounds are rewritten one
            // child at a time; it must be cleared before base.LayoutChildren so the final pass
            // applies them.
            CustomLayout.DoNotUpdateLayout = RebuildingPage = true;
            // The upper spacer is hidden while the carousel is shown.
            upperBox.IsVisible = !IsCarouselMode;
            if (Device.RuntimePlatform != Device.Android)
                listview.IsVisible = !IsCarouselMode;
            // Page toolbars are added or removed before heights are measured, so the stacking
            // includes them.
            addRemovePageToolbar();
            updateLayouts(width, height);
            if (!firstTimeLayout && isDesignMode)
                layoutOkCancelBar();
            CustomLayout.DoNotUpdateLayout = RebuildingPage = false;
            base.LayoutChildren(x, y, width, height);
            // The search view relays out after the base layout has placed it.
            if ((rec != null) && (rec.IsSearchVisible))
                searchView?.RelayoutView();
            // firstTime stays true until autoSearchShow clears it at the end of the first pass, so
            // the start position is applied once.
            if (firstTime)
            {
                if ((Device.RuntimePlatform != Device.Android) || ((this is RecordListView) && !(this as RecordListView).IsCarouselMode))
                {
                    // IsScrolling is raised during the programmatic scroll and cleared after a
                    // delay.
                    ContentPage.IsScrolling = true;
                    ScrollToStartPosition(firstTime);
                    ContentPage.DisableScrollingDelayed();
                }
                (BindingContext as RecordListViewModel)?.ExecuteListOnMapCommand();
            }
            if (Device.RuntimePlatform != Device.Android)
                resizeCarousel(width, true);
            autoSearchShow();
            // Re-entry is allowed again before the image-state restore and list resize, which may
            // request further layouts.
            recursion = false;
            restoreImageStateIfNotMatching(!firstTimeLayout && !firstTimeForScreenSize);
            // listWasReset is captured before the pass and the cells are resized only afterwards,
            // so the resize sees the final list width.
            if (reset)
                layoutLists(width, true);
        }

        /// <summary>
        /// Cached cell layouts are cleared unless DoNotResetFastLayouts was set, and the flag
        /// applies to one call only.
        /// </summary>
        private void resetFastLayoutsForCatalog()
        {
            // Cached cell layouts and the custom row height are cleared unless the flag was set
            // for this pass.
            if (!DoNotResetFastLayouts)
            {
                listCellLayouts.Clear();
                pageCellLayouts.Clear();
                HasFastLayouts = false;
                CustomRowCellHeight = 0;
            }
            DoNotResetFastLayouts = false;
        }

        /// <summary>
        /// Clears the flag first so the caches are always cleared.
        /// </summary>
        internal void ResetFastLayouts()
        {
            DoNotResetFastLayouts = false;
            resetFastLayoutsForCatalog();
        }

        /// <summary>
        /// Set false whenever modes, column sizes or design state change, so cells do not rely on
        /// cached rectangles.
        /// </summary>
        internal bool HasFastLayouts { get; set; }
        internal bool DoNotResetFastLayouts { get; set; }

        private void resizeCarousel(double width, bool layoutChanged = false)
        {
            // Carousel cells are resized only on iOS.
            if (Device.RuntimePlatform != Device.iOS)
                return;
            if (IsCarouselMode)
                carouselView.ResizeCells();
        }


        protected void layoutLists(double width, bool resizeCells = false)
        {
            // Off Android in carousel mode the carousel is resized instead of the list.
            if ((Device.RuntimePlatform != Device.Android) && IsCarouselMode)
            {
                resizeCarousel(width, resizeCells);
                return;
            }
            listview.ResizeCells();
        }

        /// <summary>
        /// Off Android the carousel is a separate view that is added in carousel mode, with a
        /// bottom catalog OK/Cancel bar moved after it and the float button raised above it, and
        /// dropped when leaving carousel mode.
        /// </summary>
        private void addRemoveListAndCarousel()
        {
            // On Android carousel items go to the list itself (see setListItems), so no separate
            // carousel view is managed.
            if (Device.RuntimePlatform == Device.Android)
                return;
            if (IsCarouselMode)
            {
                if (carouselView == null)
                    carouselView = new CustomCarouselView(listview);
                if ((mainLayout?.Children != null) && !mainLayout.Children.Contains(carouselView))
                {
                    var addOkCancelBar = (this is CatalogListView) && !(OkCancelBar.OkCancelButtonsPosition == ViewPosition.Top);
                    var cancelOkBar = (this as CatalogListView)?.okCancelBar;
                    // Blocks layout re-entry while children are moved.
                    recursion = true;
                    if ((cancelOkBar != null) && addOkCancelBar && mainLayout.Children.Contains(cancelOkBar))
                        mainLayout.Children.Remove(cancelOkBar);
                    mainLayout.Children.Add(carouselView);
                    // A visible float button that sits below the carousel in child order is raised
                    // above it.
                    if (floatButton.IsVisible && mainLayout.Children.Contains(floatButton) && (mainLayout.Children.IndexOf(floatButton) < mainLayout.Children.IndexOf(carouselView)))
                        mainLayout.RaiseChild(floatButton);
                    // The bottom catalog bar is removed and added back so it comes after the
                    // carousel in child order.
                    if ((cancelOkBar != null) && addOkCancelBar && !mainLayout.Children.Contains(cancelOkBar) && (this is CatalogListView))
                        mainLayout.Children.Add((this as CatalogListView).okCancelBar);
                    recursion = false;
                }
            }
            else
            {
                if (carouselView != null)
                {
                    if ((mainLayout?.Children != null) && mainLayout.Children.Contains(carouselView))
                    {
                        // The carousel is discarded; entering carousel mode again creates a new
                        // one.
                        mainLayout.Children.Remove(carouselView);
                        carouselView = null;
                    }
                }
                if (Device.RuntimePlatform == Device.UWP)
                {
                    // On UWP a list that is not in mainLayout is still set visible.
                    if ((mainLayout?.Children != null) && (listview != null) && !mainLayout.Children.Contains(listview))
                        listview.IsVisible = true;
                }
            }
        }

        private void restoreImageStateIfNotMatching(bool rotated)
        {
            // Gallery settings are restored only after a real size change such as rotation, not
            // after forced or first passes.
            if (rotated && IsGalleryMode)
            {
                (BindingContext as RecordListViewModel)?.HasToRestoreUserImageSettings();
            }
        }

        /// <summary>
        /// Cleared at the end of the first layout pass by autoSearchShow.
        /// </summary>
        private bool firstTime = true;

        /// <summary>
        /// Automatic search opens once, 500 ms after the first layout, when the view model asks for
        /// it.
        /// </summary>
        private void autoSearchShow()
        {
            var vm = BindingContext as RecordListViewModel;
            // Called only from LayoutChildren after its view-model check, so vm is the bound model
            // here.
            if (firstTime && vm.ListAutoSearch)
            {
                firstTime = false;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(500);
                    vm.ShowSearchCommand.Execute(null);
                });
            }
            // Cleared even when no automatic search is requested.
            firstTime = false;
        }

        private void updateLayouts(double width, double height)
        {
            // Row height first, because the heights below depend on it.
            recalculateRowHeight();
            updateSearchView(width);
            updateTextBars();
            updatePageToolBarSize(width, height);
            // The title bar relays out on later passes only.
            if (!firstTime)
                titleBar.RelayoutView();

            layoutChildrenViews(width, height);

            // Off Android the carousel is placed just below the fixed children.
            if ((Device.RuntimePlatform != Device.Android) && (carouselView != null) && IsCarouselMode)
                carouselView.Layout(new Rectangle(0, calculateNotListItemsHeight(), width, carouselView.HeightRequest));
            // Floating and scroll buttons use the height after the base page's adjustment.
            var childsHeight = calculateChildViewHeight(height);
            layoutFloatingButton(width, childsHeight);
            layoutDesignFloatinButtons();
            layoutScrollButtons(width, childsHeight, true);
            layoutScrollButtons(width, childsHeight, false);
        }
        /// <summary>
        /// Page toolbars receive the height left after other fixed children, with the page
        /// toolbar's own height added back; toolbars without commands are removed.
        /// </summary>
        protected override void updatePageToolBarSize(double width, double height)
        {
            // Example: height 700, fixed children 200 and page toolbar 48 give 548.
            var addition = height - calculateNotListItemsHeight() + pageToolbarHeight();
            base.updatePageToolBarSize(width, addition);
            // Secondary and third toolbars are sized with the page's current Width rather than the
            // width argument.
            secondaryPageToolbar.updatePageToolBarSize(Width, addition);
            var rec = BindingContext as RecordListViewModel;
            // Levels without commands are removed.
            if ((rec != null) && (rec.SecondaryPageToolbarCommands == null))
                secondaryPageToolbar.AddRemovePageToolbar(mainLayout, false, -1);
            thirdPageToolbar.updatePageToolBarSize(Width, addition);
            if ((rec != null) && (rec.ThirdPageToolbarCommands == null))
                thirdPageToolbar.AddRemovePageToolbar(mainLayout, false, -1);
        }


        /// <summary>
        /// Scrolls to the record stored as last edited.
        /// </summary>
        internal void ScrollToLastEditedItem()
        {
            scrollToLastItem(true);
        }
        /// <summary>
        /// Scrolls to the record stored as last visible, set by viewModeChanged.
        /// </summary>
        internal void ScrollToLastVisibleItem()
        {
            scrollToLastItem(false);
        }
        /// <summary>
        /// Acts only after the user has scrolled manually; finds the record whose primary key text
        /// matches the stored key.
        /// </summary>
        private void scrollToLastItem(bool isEdit)
        {
            // A display setting turns off all scrolling to remembered records.
            if (DisplaySettings.DoNotScrollToLastEdited)
                return;
            var rec = BindingContext as RecordListViewModel;
            // On Android the list source holds records directly; off Android it holds rows, so the
            // view model's flat item list gives the record index.
            var items = (Device.RuntimePlatform == Device.Android) ? listview?.ItemsSource?.Cast<object>().ToList() : (rec?.Items?.Select(i => (object)i)?.ToList());
            var pk = isEdit ? rec?.LastEditedItem : rec?.LastVisibleItem;
            // No stored key, no items or a list the user has not scrolled by hand leaves the
            // position unchanged.
            if ((listview == null) || (rec == null) || String.IsNullOrEmpty(pk) || (items == null) || !listview.ManualScrolled)
                return;

            var lastItem = items.FirstOrDefault((o) =>
            {
                var listIt = o as ListRecord;
                if ((listIt != null) && (listIt != null))
                {
                    if (listIt.PK?.Value != null)
                        return pk.Equals(listIt.PK.ValueToString(listIt.PK.Value));
                }
                return false;
            });
            if ((listview == null) || (lastItem == null))
                return;
            var lastItemIndex = items.IndexOf(lastItem);
            // Setting ScrollToPosition hands the scroll to the list view.
            listview.ScrollToPosition = lastItemIndex;
        }

        /// <summary>
        /// The first layout starts at 0; an RTL carousel or an out-of-range position jumps to the
        /// last item.
        /// </summary>
        internal void ScrollToStartPosition(bool firstLayout = false)
        {
            var rec = BindingContext as RecordListViewModel;
            if (DisplaySettings.DoNotScrollToLastEdited || (rec == null) || (rec.Items == null))
                return;
            // The first layout always starts at 0; a negative stored position means no scroll.
            var startPosition = firstLayout ? 0 : rec.ListStartPosition;
            if (startPosition < 0)
                return;
            // For example 10 items with a stored position of 12 scroll to 9; an empty list gives
            // -1, which scrollToPosition rejects.
            if ((startPosition == 0) && Translate.RTL && IsCarouselMode || (startPosition >= rec.Items.Count))
                startPosition = rec.Items.Count - 1;
            scrollToPosition(startPosition);
        }

        /// <summary>
        /// Off Android with several cells per row, each item is a row of records, so the count is
        /// multiplied by CellsInRow before the bounds check. Position 0 is only scrolled to in
        /// carousel mode or when forced.
        /// </summary>
        private void scrollToPosition(int startPosition, bool force = false)
        {
            // Uses the items actually shown by the list view.
            var items = listview?.ItemsSource?.Cast<object>().ToList();
            if (items == null)
                return;
            var size = items.Count;
            // For example 4 rows of 3 records allow positions up to 11.
            if (((Device.RuntimePlatform != Device.Android) && (CellsInRow > 1)))
                size *= CellsInRow;
            // Position 0 is skipped unless the list is a carousel or the scroll is forced, because
            // a list already starts there.
            if ((startPosition >= 0) && (items != null) && ((startPosition > 0) || IsCarouselMode || force) && (size > startPosition))
            {
                if (listview != null)
                    listview.ScrollToPosition = startPosition;
            }
        }

        /// <summary>
        /// When the toolbar has room for the title, the title bar is removed; otherwise it is
        /// reinserted just above the lines-count bar.
        /// </summary>
        private void updateTextBars(bool reset = false)
        {
            // The title moves to the toolbar only when there is room and no page icons.
            var needsToolbarWithSpace = ToolbarHasSpaceForTitle && noPageIcons;
            (BindingContext as BaseViewModel).HasTitleOnToolbar = needsToolbarWithSpace;
            (BindingContext as BaseViewModel).UpdateToolbarTitle();
            if (needsToolbarWithSpace && (titleBar != null) && mainLayout.Children.Contains(titleBar))
                mainLayout.Children.Remove(titleBar);
            else if (!needsToolbarWithSpace && (titleBar != null) && !mainLayout.Children.Contains(titleBar))
                mainLayout.Children.Insert(mainLayout.Children.IndexOf(linesCountBar), titleBar);
            if (reset)
                titleBar.ForceToLayoutView();
            // The lines-count bar relays out on every call.
            linesCountBar.RelayoutView();
        }

        /// <summary>
        /// Stacks visible children top to bottom at full width; list-type views take the leftover
        /// height, and page toolbars are placed separately from the lines-count bar and do not
        /// advance the running y.
        /// </summary>
        protected virtual void layoutChildrenViews(double width, double height)
        {
            double yChildPosition = 0;
            double childsHeight = 0;
            double toolbarHeight = 0;
            // Uses the height after the base page's adjustment.
            height = calculateChildViewHeight(height);

            var restOfChildHeg = calculateNotListItemsHeight();
            // Example: 600 of height and 200 of fixed children leave 400 for the list.
            var listHeight = height - restOfChildHeg;

            var isDesign = isDesignMode;
            // Design mode places no page toolbars, so no toolbar offset is added.
            var pageToolbarHeight = isDesign ? 0 : calculatePageToolbarHeight();
            var sizedToolbar = false;
            // Starts from the lines-count bar's previous bounds and is updated once the bar is
            // placed in this pass.
            var startHeight = CustomLayout.GetLayoutBounds(linesCountBar).Y + linesCountBar.HeightRequest;
            foreach (var view in mainLayout.Children.Where((ch) => ch.IsVisible))
            {
                // Off Android the list is skipped in carousel mode and the carousel outside it.
                if ((Device.RuntimePlatform != Device.Android) && ((view is ListView) && IsCarouselMode || (view is CustomCarouselView) && !IsCarouselMode))
                    continue;
                // Design overlays are positioned elsewhere in design mode.
                if (isDesign && ((view == designLabelsScroll) || (view == designCellBorderLeft) || (view == designCellBorderRight) || (view == designCellBorderBottom)))
                    continue;
                var isPageToolbar = secondaryPageToolbar.IsPageToolbarView(view) || isPageToolbarView(view) || thirdPageToolbar.IsPageToolbarView(view);
                if (isPageToolbar)
                {
                    layoutIfPageToolbar(view, startHeight);
                    toolbarHeight = thirdPageToolbar.IsPageToolbarView(view) ? thirdPageToolbar.ReducedHeight(true) :
                        secondaryPageToolbar.IsPageToolbarView(view) ? secondaryPageToolbar.ReducedHeight(true) : this.pageToolbarHeight();

                }
                // The combined page toolbar height is added once, just before the first list-type
                // view, so the list starts below all stacked toolbars.
                if (!sizedToolbar)
                {
                    if ((view is ListView) || (view is TableScrollView) || (view is CustomCarouselView))
                    {
                        yChildPosition += pageToolbarHeight;
                        sizedToolbar = true;
                    }
                }
                // List-type views take the leftover height, page toolbars their reduced height and
                // other children their requested height.
                childsHeight = ((view is ListView) || (view is CustomCarouselView) || (view is TableScrollView)) ? listHeight : isPageToolbar ? toolbarHeight :
                    view.HeightRequest;


                // A bottom OK/Cancel bar in a catalog list is clamped to the page bottom; a top
                // one is the point where the toolbar offset is applied instead.
                var calendarView = this as CatalogListView;
                if ((calendarView != null) && (view == calendarView.okCancelBar))
                {
                    if (((int)OkCancelBar.OkCancelButtonsPosition == (int)ViewPosition.Bottom) && (yChildPosition > height - childsHeight))
                        yChildPosition = height - childsHeight;
                    if (!sizedToolbar && (OkCancelBar.OkCancelButtonsPosition == ViewPosition.Top))
                    {
                        yChildPosition += pageToolbarHeight;
                        sizedToolbar = true;
                    }
                }

                // Toolbars were placed by layoutIfPageToolbar; their height enters the running y
                // once through pageToolbarHeight.
                if (!isPageToolbar)
                {
                    CustomLayout.SetLayoutBounds(view, new Rectangle(0, yChildPosition, width, childsHeight));
                    if (view == linesCountBar)
                        startHeight = CustomLayout.GetLayoutBounds(linesCountBar).Y + linesCountBar.HeightRequest;
                    yChildPosition += childsHeight;
                }
            }
            // The leftover height is stored on whichever view shows the records.
            if ((Device.RuntimePlatform != Device.Android) && (carouselView != null) && IsCarouselMode)
                carouselView.HeightRequest = listHeight;
            else if ((listview != null) && !IsCarouselMode)
                listview.HeightRequest = listHeight;
            layoutFilterButton();
            layoutAttachSharedFileButton();
            // Table mode lays out the header and list within the list height.
            if (IsTableMode)
                layoutTableModeList(width,listHeight);
        }

        protected double calculatePageToolbarHeight()
        {
            double pageToolbarHeight = 0;

            // Adds each visible level: secondary, third and the first page toolbar.
            if (secondaryPageToolbar.IsVisble())
                pageToolbarHeight += secondaryPageToolbar.ReducedHeight(true);
            if (thirdPageToolbar.IsVisble())
                pageToolbarHeight += thirdPageToolbar.ReducedHeight(true);
            var defaultPageToolbar = mainLayout.Children.FirstOrDefault(ch => isPageToolbarView(ch));
            if (defaultPageToolbar != null)
                pageToolbarHeight += this.pageToolbarHeight();
            return pageToolbarHeight;
        }

        /// <summary>
        /// Sums the fixed-height children, using each page toolbar's reduced height instead of its
        /// HeightRequest.
        /// </summary>
        protected double calculateNotListItemsHeight()
        {
            // Same filter as isCalculatedChild, so lists and floating buttons are left out.
            double childsHeight = 0;
            foreach (var ch in mainLayout.Children.Where(ch => isCalculatedChild(ch)))
            {
                childsHeight += ((thirdPageToolbar.IsPageToolbarView(ch) || secondaryPageToolbar.IsPageToolbarView(ch) || isPageToolbarView(ch)) ? (thirdPageToolbar.IsPageToolbarView(ch) ? thirdPageToolbar.ReducedHeight(true) :
                    secondaryPageToolbar.IsPageToolbarView(ch) ? secondaryPageToolbar.ReducedHeight(true) : this.pageToolbarHeight()) : ch.HeightRequest);
            }
            return childsHeight;
        }

        private void layoutFilterButton()
        {
            if ((listview == null) || (filterButton == null))
                return;
            var systemMethd = DependencyService.Get<ISystemMethods>();
            // In RTL the button sits half a width from the left edge, otherwise at the right edge.
            var xPosition = Translate.RTL ? filterButton.WidthRequest / 2 : systemMethd.ScreenWidth - filterButton.WidthRequest * floatButtonMult;
            var yPosition = 0d;
            // Catalog lists and pages without back button or favourites menu place the button
            // relative to the top; others relative to the lines-count bar.
            if ((this is CatalogListView) || ((BindingContext as BaseViewModel is BaseViewModel) && !(BindingContext as BaseViewModel).HasBackButton && !(BindingContext as BaseViewModel).HasFavoriteMenu))
            {
                yPosition = searchView.IsVisible ? filterButton.HeightRequest / 4 : -filterButton.HeightRequest / 4;
            }
            else
            {
                var rect = CustomLayout.GetLayoutBounds(linesCountBar);
                yPosition = ToolbarHasSpaceForTitle ? rect.Bottom : rect.Top;
                var rec = BindingContext as RecordListViewModel;
                if ((rec != null) && rec.IsSearchVisible)
                    yPosition -= ToolbarView.BarHeight;
            }
            // Example: bar 56, y position 100 and button 56 give 100 for the top edge.
            var yMargin = ToolbarView.BarHeight + yPosition - filterButton.HeightRequest / 2;
            CustomLayout.SetLayoutBounds(filterButton, new Rectangle(xPosition, yMargin, filterButton.WidthRequest, filterButton.HeightRequest));
            var content = this.Content as CustomLayout;
            if (content != null)
            {
                // The button is added to the page content once and moved on later passes.
                if (!(content.Children?.Contains(filterButton) ?? false))
                    content.Children?.Add(filterButton);
            }
        }

        private void updateSearchView(double width)
        {
            if (this.BindingContext == null)
                return;
            // Search layout runs only while search is shown.
            var show = (BindingContext as BaseViewModel)?.IsSearchVisible ?? false;
            if (show)
            {
                searchView.LayoutSearchView(width);
                // Focus is set once each time search opens; hiding search re-arms it.
                if (firstTimeFocus)
                {
                    searchView.SearchEntryFocus();
                    firstTimeFocus = false;
                }
            }
            else firstTimeFocus = true;
        }

        private bool firstTimeFocus = true;
        internal void ResetSearchText()
        {
            if (searchView != null)
                searchView.ResetText();
        }

        protected RecordListListView createListView()
        {
            var systemMethd = DependencyService.Get<ISystemMethods>();
            // Items are not grouped, fill the page and have no separators.
            var list = new RecordListListView(this)
            {
                IsGroupingEnabled = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                SeparatorVisibility = SeparatorVisibility.None
            };
            list.SetBinding(ListView.ItemTappedCommandProperty, "ItemTappedCmd");
            list.SetBinding(ListView.CellsInRowProperty, new Binding("CellsInRow"));
            list.SetBinding(ListView.GalleryImageStateProperty, new Binding("GalleryImageState"));
            // iOS uses TableListCell rows, UWP and WPF take pooled cells from the list, and
            // Android keeps the list's default template.
            if (Device.RuntimePlatform == Device.iOS)
                list.ItemTemplate = new DataTemplate(() => new TableListCell(list));
            else if ((Device.RuntimePlatform == Device.UWP) || (Device.RuntimePlatform == Device.WPF))
                list.ItemTemplate = new DataTemplate(() => list.GetFreeTableListCell());
            return list;
        }

        public List<ListRecord> ListItems { get { return (List<ListRecord>)this.GetValue(ListItemsProperty); } set { SetValue(ListItemsProperty, value); } }
        public static BindableProperty ListItemsProperty = BindableProperty.Create(propertyName: "ListItems", returnType: typeof(List<ListRecord>), declaringType: typeof(RecordListView), defaultValue: null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: ListItemsChanged);
        /// <summary>
        /// Pushes each new item list from the view model into the list or carousel.
        /// </summary>
        private static void ListItemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as RecordListView;
            if ((view == null) || (view.listview == null))
                return;
            // The first assignment, when the old value is null, skips the RTL scroll.
            view.setListItems(newValue as System.Collections.Generic.List<ListRecord>, oldValue == null);
        }

        /// <summary>
        /// Items go either to the carousel (carousel mode off Android) or to the list, never both.
        /// An RTL carousel scrolls to its last item, which holds the first record after reversal.
        /// </summary>
        private void setListItems(List<ListRecord> list, bool ignoreScrolling = false)
        {
            // A null list leaves the current items in place.
            if (list == null)
                return;

            var listedItems = arrangeItems(list);
            var reverseCarousel = Translate.RTL && IsCarouselMode;
            var toCarousel = (Device.RuntimePlatform != Device.Android) && IsCarouselMode;

            if (carouselView != null)
                carouselView.ItemsSource = toCarousel ? listedItems : null;
            if (listview != null)
                listview.ItemsSource = toCarousel ? null : listedItems;
            // listedItems.Count() counts rows or records depending on how arrangeItems built them.
            if (reverseCarousel && !ignoreScrolling && (listedItems != null))
                scrollToPosition(listedItems.Count() - 1);
            return;
        }

        /// <summary>
        /// Off Android outside carousel mode the grouped rows are used as is.
        /// </summary>
        private System.Collections.Generic.IEnumerable<object> arrangeItems(List<ListRecord> list)
        {
            if (list == null)
                return null;

            System.Collections.Generic.List<System.Collections.Generic.List<ListRecord>> listedItems = null;
                // Records are grouped into rows of CellsInRow on every platform.
                listedItems = recreateListedItems(list);

            if ((Device.RuntimePlatform != Device.Android) && !IsCarouselMode)
                return listedItems;

            // Android and carousel sources get flat record lists from reverseItemsIfRTL.
            return reverseItemsIfRTL(list, listedItems);
        }

        /// <summary>
        /// On Android in RTL, rows are flattened back in their reversed order; an RTL carousel
        /// instead uses a reversed copy of the original list.
        /// </summary>
        private IEnumerable<object> reverseItemsIfRTL(List<ListRecord> list, List<List<ListRecord>> listedItems)
        {
            System.Collections.Generic.List<ListRecord> processedList = list;
            // On Android in RTL the reversed rows are flattened when rows hold more than one
            // record or the page is a carousel.
            if (((Device.RuntimePlatform == Device.Android) && Translate.RTL) && ((listedItems?.Count > 0) && ((listedItems?[0]?.Count > 1) || IsCarouselMode)))
            {
                System.Collections.Generic.List<ListRecord> reversed = new System.Collections.Generic.List<ListRecord>();
                foreach (var l in listedItems)
                    foreach (var r in l)
                        reversed.Add(r);
                processedList = reversed;
            }
            else processedList = list;
            // An RTL carousel overrides that with a reversed copy of the original list.
            if (IsCarouselMode && Translate.RTL)
            {
                processedList = new System.Collections.Generic.List<ListRecord>(list);
                processedList.Reverse();
            }
            return processedList as IEnumerable<object>;
        }

        /// <summary>
        /// Groups records into rows of CellsInRow, for example 7 records with 3 per row give
        /// [3,3,1]. In RTL the last row is padded with invisible records to full width and each row
        /// is reversed.
        /// </summary>
        private List<System.Collections.Generic.List<ListRecord>> recreateListedItems(List<ListRecord> items)
        {
            if (items == null)
                return null;
            System.Collections.Generic.List<System.Collections.Generic.List<ListRecord>> mainList = new System.Collections.Generic.List<System.Collections.Generic.List<ListRecord>>();
            System.Collections.Generic.List<ListRecord> currentList = null;
            int count = 0;
            // Each pass starts a new row at count and takes up to CellsInRow records.
            for (; count < items.Count; count += CellsInRow)
            {
                currentList = new System.Collections.Generic.List<ListRecord>();
                for (int i = 0; i < CellsInRow; i++)
                    if ((count + i) < items.Count)
                        currentList.Add(items[count + i]);
                mainList.Add(currentList);
            }
            if (count < items.Count)
            {
                currentList = new System.Collections.Generic.List<ListRecord>();
                for (; count < items.Count; count++)
                    currentList.Add(items[count]);
                mainList.Add(currentList);
            }

            // Example: 7 records, 3 per row in RTL: the last row gets 2 invisible records and each
            // row is reversed, giving [3,2,1], [6,5,4], [hidden, hidden, 7].
            if (Translate.RTL && (CellsInRow > 1) && (mainList?.Count > 0))
            {
                if (mainList?.Last()?.Count > 0)
                    if (items.Count % CellsInRow != 0)
                        for (var i = items.Count % CellsInRow; i < CellsInRow; i++)
                        {
                            mainList.Last().Add(new ListRecord((BindingContext as RecordListViewModel)?.RecList) { IsVisible = false });
                        }
                foreach (var l in mainList)
                    l.Reverse();
            }
            return mainList;
        }

        /// <summary>
        /// Handlers are detached before the children are cleared and unbound, so no message or
        /// event reaches a disposed view.
        /// </summary>
        public override void DisposeResources()
        {
            // The base page disposes first, then this page's events are removed.
            base.DisposeResources();
            addRemoveEvents(false);

            // Drag-and-drop handlers on the design gestures are detached.
            if (designDeleteCommandDropGesture != null)
            {
                designDeleteCommandDropGesture.DragOver -= dragOverDeleteButton;
                designDeleteCommandDropGesture.Drop -= dropOnDeleteButton;
            }
            if (horizontalScroll != null)
                horizontalScroll.Scrolled -= horizontalScrolled;
            if (designAddCommandDropGesture != null)
            {
                designAddCommandDropGesture.DragOver -= dragOverDeleteButton;
                designAddCommandDropGesture.Drop -= dropOnDeleteButton;
            }
            disposeDesignSwipes();
            if (mainLayout != null)
            {
                // Children are unbound before being cleared so bindings no longer reach the view
                // model.
                foreach (var ch in mainLayout.Children)
                    ch.BindingContext = null;
                mainLayout.Children.Clear();
                mainLayout = null;
            }
            // The list is disposed separately because it may live inside the table layout rather
            // than mainLayout.
            if (listview != null)
                listview.DisposeList();
            listview = null;
            if (carouselView != null)
                carouselView.Dispose();
            if (filterButton != null)
            {
                filterButton.BindingContext = null;
                filterButton.Command = null;
            }
            if (calendarBar != null)
                calendarBar.BindingContext = null;
            calendarBar = null;
            filterButton = null;
            carouselView = null;
            searchView.Dispose();
            searchView = null;
            linesCountBar = null;
            if (pathView != null)
                pathView.Dispose();
            pathView = null;
            scrollToBottomButton = null;
            scrollToTopButton = null;
            titleBar = null;
            upperBox = null;
            // The toolbar view is disposed and released last.
            toolbarView.DisposeResources();
            toolbarView = null;
            PopupViewContainer = null;
        }

        private void addRemoveEvents(bool add)
        {
            // Each helper unsubscribes first and subscribes again only when add is true.
            addRemoveUpdateItemsEvent(add);
            addFocusOnSearchEvent(add);
            addRemoveUpdateCountLineSize(add);
            addRemoveDesignModeChanges(add);
            addRemovePageToolbarRefresh(add);

        }
        /// <summary>
        /// Clears any drop target and styles the button for add or delete depending on whether the
        /// field is currently shown.
        /// </summary>
        private void dragOverDeleteButton(object sender, DragEventArgs e)
        {
            // The drop destination is cleared while hovering over the button.
            if (e.Data.Properties.ContainsKey("dragDestinationProperty"))
                e.Data.Properties["dragDestinationProperty"] = null;
            if (e.Data.Properties.ContainsKey("dragSourceProperty"))
            {
                var lf = e.Data.Properties["dragSourceProperty"] as ListField;
                if (lf != null)
                    changeDesignButtonUI(true, !lf.ToShow);
            }
            // The plus button is animated on every drag-over.
            ContentPage.AnimateViewZoomInZoomOut(designPlusButton, 250);
        }

        /// <summary>
        /// A field dragged from the menu (not shown) is added; a shown field dropped here is
        /// deleted.
        /// </summary>
        private void dropOnDeleteButton(object sender, DropEventArgs e)
        {
            // The drop is handled here.
            e.Handled = true;
            DisplayDesignFloatButton(false, false);
            // A field that is not shown counts as dragged from the menu.
            var fromMenu = e.Data.Properties.ContainsKey("dragSourceProperty") && (e.Data.Properties["dragSourceProperty"] as ListField is ListField) && !(e.Data.Properties["dragSourceProperty"] as ListField).ToShow;
            changeDesignButtonUI(false, false);
            var rec = BindingContext as RecordListViewModel;
            if ((rec != null) && e.Data.Properties.ContainsKey("dragSourceProperty"))
            {
                var listFld = e.Data.Properties["dragSourceProperty"] as ListField;
                if (listFld != null)
                {
                    if (fromMenu && !listFld.ToShow)
                        rec.DesignAddCommand(listFld, true);
                    else if (!fromMenu && listFld.ToShow)
                        rec.DesignDeleteCommand(listFld, true);
                }
            }
        }
        private void createDesignViews()
        {
            // Design views exist only in the design app.
            if (App.IsDesignApp)
            {
                designLabelsScroll = new DesignLabelsScroll();
                designCellBorderLeft = new BoxView();
                designCellBorderRight = new BoxView();
                designCellBorderBottom = new BoxView();
                // The cell borders show only while design mode is on.
                designCellBorderLeft.SetBinding(IsVisibleProperty, "DesignModeEnabled");
                designCellBorderRight.SetBinding(IsVisibleProperty, "DesignModeEnabled");
                designCellBorderBottom.SetBinding(IsVisibleProperty, "DesignModeEnabled");
                designCommandsScroll = new DesignCommandsScroll(this);
            }
        }

        private void disposeDesignSwipes()
        {
            // Design scroll views are disposed and released.
            if (designLabelsScroll != null)
                designLabelsScroll.Dispose();
            designLabelsScroll = null;
            if (designCommandsScroll != null)
                designCommandsScroll.Dispose();
            designCommandsScroll = null;
        }
        internal void ResetDesignButtons()
        {
            changeDesignButtonUI(false, false);
        }

        /// <summary>
        /// The first cell resets the design box colours.
        /// </summary>
        internal void ResetDesignBoxColors()
        {
            (listview?.ListCells?.FirstOrDefault() as ListCell)?.ResetDesignBoxColors();
        }

        /// <summary>
        /// The base page creates the first toolbar; the secondary and third are created here.
        /// </summary>
        private void listCreatePageToolbar()
        {
            createPageToolbar(true);
            secondaryPageToolbar = new PageToolbar(this);
            thirdPageToolbar = new PageToolbar(this);
        }

        internal void UpdateCatalogToolbar()
        {
            ReducePageToolbar();
            secondaryPageToolbar.ReducePageToolbar();
            thirdPageToolbar.ReducePageToolbar();
            updatePageToolbarBindings();
        }

        /// <summary>
        /// Acts only when called for a toolbar other than the secondary or third; both are reduced,
        /// and reset also clears the menu filter.
        /// </summary>
        internal void HideSecondaryToolbar(PageToolbar v, bool reset)
        {
            if ((v != secondaryPageToolbar) && (v != thirdPageToolbar))
            {
                var rec = BindingContext as RecordListViewModel;
                if (rec != null)
                {
                    secondaryPageToolbar.ReducePageToolbar();
                    thirdPageToolbar.ReducePageToolbar();
                    if (reset)
                        rec.ResetMenuFilter();
                }
            }
        }

        /// <summary>
        /// Same check as HideSecondaryToolbar, but both levels are removed and the menu filter is
        /// always reset.
        /// </summary>
        internal void RemoveSecondaryToolbar(PageToolbar v)
        {
            if ((v != secondaryPageToolbar) && (v != thirdPageToolbar))
            {
                var rec = BindingContext as RecordListViewModel;
                if (rec != null)
                {
                    secondaryPageToolbar.AddRemovePageToolbar(mainLayout, false, -1);
                    thirdPageToolbar.AddRemovePageToolbar(mainLayout, false, -1);
                    rec.ResetMenuFilter();
                }
            }
        }

        /// <summary>
        /// Toolbar bindings are refreshed only in menu-filter mode.
        /// </summary>
        private void updatePageToolbarBindings()
        {
            var rec = BindingContext as RecordListViewModel;
            if ((rec != null) && rec.IsMenuFilter)
            {
                pageToolbarUpdateBindingContext(rec.PageToolbarCommands);
                secondaryPageToolbar?.UpdateBindingContext(rec.SecondaryPageToolbarCommands);
                thirdPageToolbar?.UpdateBindingContext(rec.ThirdPageToolbarCommands);
            }
        }

        /// <summary>
        /// Adds or removes the three toolbar levels in menu-filter mode; the secondary goes at the
        /// first page toolbar's index (or the list's) and the third at the secondary's, so they
        /// stack in order above the list.
        /// </summary>
        private void addRemovePageToolbar()
        {
            var rec = (BindingContext as RecordListViewModel);
            // Toolbars are not changed in design mode.
            if ((rec != null) && (mainLayout != null) && !rec.DesignModeEnabled)
            {
                AddRemovePageToolbar(mainLayout, rec.IsMenuFilter);
                var addSecondary = rec.IsMenuFilter && (rec.SecondaryPageToolbarCommands != null);
                var first = mainLayout.Children.FirstOrDefault(ch => isPageToolbarView(ch));
                var containingView = (first != null) ? first : listview;
                // Inserting at this index puts the secondary toolbar before the first page
                // toolbar, or before the list when none is present.
                var indexOfSecondary = mainLayout.Children.IndexOf(containingView);
                secondaryPageToolbar?.AddRemovePageToolbar(mainLayout, addSecondary, indexOfSecondary);
                var addThird = rec.IsMenuFilter && (rec.ThirdPageToolbarCommands != null);
                var firstSecondary = mainLayout.Children.FirstOrDefault(ch => secondaryPageToolbar.IsPageToolbarView(ch));
                var containingViewSecondary = (firstSecondary != null) ? firstSecondary : listview;
                var indexOfThird = mainLayout.Children.IndexOf(containingViewSecondary);
                thirdPageToolbar?.AddRemovePageToolbar(mainLayout, addThird, indexOfThird);
            }
        }

        /// <summary>
        /// Removes all three toolbar levels.
        /// </summary>
        private void removeAllPageToolbars()
        {
            AddRemovePageToolbar(mainLayout, false);
            secondaryPageToolbar?.AddRemovePageToolbar(mainLayout, false);
            thirdPageToolbar?.AddRemovePageToolbar(mainLayout, false);
        }

        /// <summary>
        /// Toolbars are placed below the lines-count bar, each offset by the heights of the levels
        /// above it.
        /// </summary>
        private void layoutIfPageToolbar(View view, double startHeight)
        {
            // The first toolbar sits below the lines-count bar, and each following level is offset
            // by the heights of the levels above it.
            if (isPageToolbarView(view))
                layoutPageToolbar(0, startHeight);
            else if (secondaryPageToolbar?.IsPageToolbarView(view) ?? false)
                secondaryPageToolbar?.LayoutView(0, startHeight + pageToolbarHeight());
            else if (thirdPageToolbar?.IsPageToolbarView(view) ?? false)
                thirdPageToolbar?.LayoutView(0, startHeight + pageToolbarHeight() + secondaryPageToolbar.ReducedHeight(true));
        }


        /// <summary>
        /// Refresh handlers react only to messages from the bound view model. If the secondary
        /// toolbar is missing, prevWidth/prevHeight are set to -1 during the update and then
        /// restored, so later LayoutChildren calls still see the unchanged size.
        /// </summary>
        private void addRemovePageToolbarRefresh(bool add)
        {
            // Menu-filter refresh messages from the bound view model rebind and relayout the
            // toolbars.
            MessagingCenter.Unsubscribe<RecordListViewModel>(this, "MenuFilterRefreshCommandMessage");
            if (add)
            {
                MessagingCenter.Subscribe<RecordListViewModel>(this, "MenuFilterRefreshCommandMessage", (sender) =>
                {
                    if ((sender == null) || (sender != BindingContext))
                        return;
                    // Bindings are refreshed before the toolbars are added or removed.
                    updatePageToolbarBindings();
                    addRemovePageToolbar();
                    if ((prevWidth > 0) && (prevHeight > 0))
                    {
                        var pw = prevWidth;
                        var ph = prevHeight;
                        var secondary = mainLayout.Children.FirstOrDefault(ch => secondaryPageToolbar.IsPageToolbarView(ch));
                        if ((secondaryPageToolbar != null) && (secondary == null))
                        {
                            prevWidth = prevHeight = -1;
                        }
                        updateLayouts(pw, ph);
                        prevWidth = pw;
                        prevHeight = ph;
                    }
                    // Each toolbar scrolls to its selected item.
                    scrollToBold();
                });
            }

            // Reduce messages shrink all three toolbar levels.
            MessagingCenter.Unsubscribe<RecordListViewModel>(this, "MenuFilterReduceFilterMessage");
            if (add)
            {
                MessagingCenter.Subscribe<RecordListViewModel>(this, "MenuFilterReduceFilterMessage", (sender) =>
                {
                    if ((sender == null) || (sender != BindingContext))
                        return;
                    ReducePageToolbar();
                    secondaryPageToolbar.ReducePageToolbar();
                    thirdPageToolbar.ReducePageToolbar();
                });
            }
        }

        /// <summary>
        /// Scrolls each toolbar level to its selected item.
        /// </summary>
        private void scrollToBold()
        {
            pageToolbarScrollToSelected();
            secondaryPageToolbar.ScrollToSelected();
            thirdPageToolbar.ScrollToSelected();
        }

    }
}
