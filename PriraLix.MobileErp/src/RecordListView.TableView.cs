/*
 * Renders a RecordListView's records as fixed-size rows of column cells, with a matching header
 * row, a splitter-aware layout base and a scroll view that scrolls by deltas. TableModeCell builds
 * one child view per visible field when its binding context arrives, then sizes and fills each one
 * in drawCell using the parent's CellSize rectangles, caching page-cell layouts in the parent's
 * pageCellLayouts by column index. TableModeViewHeader does the same for column titles from the
 * view model's TableItemsNames, using ColumnSize. TableModeLayout passes splitter drags to the
 * enclosing page's ResizeCell, and TableScrollView asks its CatalogListView ancestor for scroll
 * permission and header height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    /// <summary>
    /// A table cell for RecordListView
    /// </summary>
    public class TableModeCell : ViewCell, IDisposable
    {
        /// <summary>
        /// The owning list view supplies the row size, column rectangles, font size and the shared
        /// layout cache; every drawing path returns early when it is null.
        /// </summary>
        private RecordListView parentPage;
        public TableModeCell(RecordListView p)
        {
            parentPage = p;
            View = new TableModeLayout();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // On Android the binding context is the record itself; on other platforms it is a
            // collection of records and only its first item is shown.
            ListRecord vm = Device.RuntimePlatform == Device.Android ? BindingContext as ListRecord : (BindingContext as IEnumerable<ListRecord>)?.FirstOrDefault();
            if (vm == null || parentPage == null || !(View is CustomLayout l))
                return;
            IEnumerable<Field> cells = vm.TableViewFields();
            double w = parentPage.ViewWidth;
            int h = parentPage.CellHeight;
            if (l.HeightRequest != h)
                l.HeightRequest = h;
            if (l.WidthRequest != w)
                l.WidthRequest = w;
            // Pins the row layout to the parent's width and row height, so a 360 wide view with 48
            // high cells gives bounds (0, 0, 360, 48).
            CustomLayout.SetLayoutBounds(l, new Rectangle(0, 0, w, h));
            // When the record yields no fields, the cell is disposed instead, which drops its
            // children and bindings.
            if (cells != null && parentPage != null)
            {
                // i is the column index passed to CellSize and used to pick an existing child for
                // reuse; a null field still consumes an index, so later columns keep their
                // positions.
                int i = 0;
                foreach (Field f in cells)
                {
                    if (f == null)
                    {
                        ++i;
                        continue;
                    }
                    // Reuses the child at the same position when it already has the right type, so
                    // rebinding a recycled cell does not create new views.
                    View link = l.Children.Count > i ? l.Children.ElementAt(i) : null;
                    Rectangle bounds = parentPage.CellSize(i);
                    if (f is PageField pf)
                    {
                        if (!pf.ToShow) continue;
                        // A page field needs a PageCellView; any other view found at this slot is
                        // replaced by a new one.
                        if (link == null || !(link is PageCellView))
                            link = new PageCellView(parentPage, pf, true, true) { WidthRequest = bounds.Width, HeightRequest = bounds.Height };
                    }
                    else if (f is ListField flf)
                    {
                        if (!flf.ToShow) continue;
                        // Plain list fields are shown as a ListCellLabel that is bound to the
                        // field and uses the parent's font size.
                        if (link == null || !(link is ListCellLabel))
                            link = new ListCellLabel() { FontFamily = Theme.DefaultFontFamily, FontSize = parentPage.fontSize, BindingContext = f };
                    }
                    if (link != null)
                    {
                        if (link.WidthRequest != bounds.Width) link.WidthRequest = bounds.Width;
                        if (link.HeightRequest != bounds.Height) link.HeightRequest = bounds.Height;
                        CustomLayout.SetLayoutBounds(link, bounds);
                        // The binding is reassigned only when it differs, which avoids re-running
                        // the child's binding updates.
                        if (link.BindingContext != f) link.BindingContext = f;
                        l.Children.Add(link);
                    }
                    ++i;
                }
                // Once the children exist, drawCell sizes and fills them, and ForceUpdateSize asks
                // the list to re-measure the row.
                drawCell(0, 0, w, h);
                ForceUpdateSize();
            }
            else
                this.Dispose();
        }

        /// <summary>
        /// Lets the owner re-run the same child layout that binding triggers, with explicit bounds.
        /// </summary>
        internal void ManualLayout(double x, double y, double width, double height)
        {
            drawCell(x, y, width, height);
        }

        public void ExecuteCommand()
        {
            RecordListViewModel vm = parentPage?.BindingContext as RecordListViewModel;
            // Unlike OnBindingContextChanged, this accepts the context either as a Record or as a
            // List of ListRecord, taking the first item of the list.
            var r = BindingContext as Record ?? (BindingContext as List<ListRecord>)?.FirstOrDefault();
            ICommand cmd = vm?.TapCommandForRecord(r);
            // The tap command runs only when the view model allows taps and design mode is off.
            if (cmd != null && vm != null && vm.UserTapAvailable && !vm.DesignModeEnabled)
                cmd.Execute(r);
        }

        /// <summary>
        /// Walks the children in order, giving child i the rectangle CellSize(i) and the full row
        /// height, then refreshes each child's content according to its type.
        /// </summary>
        private void drawCell(double x, double y, double width, double height)
        {
            if (BindingContext == null || parentPage == null)
                return;
            CustomLayout l = View as CustomLayout;
            // Resets the static flag that every CustomLayout shares before any bounds are set
            // below.
            CustomLayout.DoNotUpdateLayout = false;
            int i = 0;
            if (l.HeightRequest != height) l.HeightRequest = height;
            if (l.WidthRequest != width) l.WidthRequest = width;
            CustomLayout.SetLayoutBounds(l, new Rectangle(0, 0, width, height));
            double h = cellHeight();
            foreach (View link in l.Children)
            {
                Rectangle bounds = parentPage.CellSize(i);
                if (link.HeightRequest != h) link.HeightRequest = h;
                if (link.WidthRequest != bounds.Width) link.WidthRequest = bounds.Width;
                CustomLayout.SetLayoutBounds(link, bounds);
                if (link is PageCellView pcv)
                {
                    // Page-cell layouts are computed once per column index and cached on the
                    // parent; when HasFastLayouts is set and column i has an entry, the cached
                    // layout is applied instead of being recomputed.
                    var fastlayout = parentPage.HasFastLayouts && parentPage.pageCellLayouts.ContainsKey(i) ? parentPage.pageCellLayouts[i] : null;
                    if (fastlayout != null)
                        pcv.FastLayout(fastlayout, bounds.Width, height, true);
                    else
                    {
                        // Otherwise the page cell computes its own layout, and a non-null result
                        // is stored under column i so later rows can reuse it.
                        fastlayout = pcv.LayoutPageCell(bounds.Width, height, false, true);
                        if (fastlayout != null)
                            parentPage.pageCellLayouts[i] = fastlayout;
                    }
                }
                else if (link is ListCellLabel clabel)
                {
                    if (clabel.WidthRequest != bounds.Width) clabel.WidthRequest = bounds.Width;
                    if (clabel.HeightRequest != h) clabel.HeightRequest = h;
                    if (clabel.FontSize != parentPage.fontSize) clabel.FontSize = parentPage.fontSize;
                    if (clabel.BindingContext is ListField cf)
                    {
                        // While search is visible, the formatted text is always reassigned from
                        // DisplayText; otherwise it is set only when the string has changed.
                        if ((parentPage?.BindingContext as RecordListViewModel)?.IsSearchVisible ?? false)
                            clabel.CustomFormattedText = cf.DisplayText;
                        else if (!cf.DisplayText.Equals(clabel.CustomFormattedText?.ToString()))
                            clabel.CustomFormattedTextString = cf.DisplayText;
                    }
                }
                else if (link is CustomLayout cl && cl?.Children?.FirstOrDefault() is ListCellLabel l2)
                {
                    CustomLayout.SetLayoutBounds(l2, bounds);
                    if (l2.WidthRequest != bounds.Width) l2.WidthRequest = bounds.Width;
                    if (l2.HeightRequest != h) l2.HeightRequest = h;
                    if (l2.FontSize != parentPage.fontSize) l2.FontSize = parentPage.fontSize;
                    if (cl.WidthRequest != bounds.Width) cl.WidthRequest = bounds.Width;
                    if (cl.HeightRequest != h) cl.HeightRequest = h;
                }
                ++i;
            }
            // Marks the cache as ready, so later drawCell calls on any row try pageCellLayouts
            // first.
            parentPage.HasFastLayouts = true;
            CustomLayout.DoNotUpdateLayout = false;
            // forceToDraw lays out the row at the parent's current ViewWidth and CellHeight,
            // regardless of the width and height passed to drawCell.
            forceToDraw();
        }

        private void forceToDraw()
        {
            CustomLayout l = View as CustomLayout;
            if (l == null)
                return;
            l.Layout(new Rectangle(0, 0, parentPage.ViewWidth, parentPage.CellHeight));
        }

        private double cellHeight()
        {
            return parentPage != null ? parentPage.CellHeight: 0;
        }

        /// <summary>
        /// Unbinds every child and disposes those that are IDisposable, empties the layout, then
        /// clears the layout's and the cell's own binding contexts.
        /// </summary>
        public void Dispose()
        {
            if (View is CustomLayout cl)
            {
                if (cl?.Children is IList<View> cs)
                {
                    foreach (var child in cs)
                    {
                        child.BindingContext = null;
                        if (child is IDisposable d)
                            d.Dispose();
                    }
                    cl.Children.Clear();
                }
                if (cl != null)
                {
                    cl.BindingContext = null;
                }
            }
            this.BindingContext = null;
        }
    }

    /// <summary>
    /// Model for a TableModeViewHeader
    /// </summary>
    public class TableModeViewHeader : TableModeLayout
    {
        public RecordListView ParentPage { get; private set; }
        public TableModeViewHeader(RecordListView p) => ParentPage = p;

        /// <summary>
        /// Reacts only when the binding context is a RecordListViewModel whose TableItemsNames is
        /// not null, and sizes the header to the parent's width and header height.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var vm = (BindingContext as RecordListViewModel)?.TableItemsNames;
            if (vm == null || ParentPage == null)
                return;
            double w = ParentPage.ViewWidth;
            double h = ParentPage.HeaderHeight;
            if (this.HeightRequest != h) this.HeightRequest = h;
            if (this.WidthRequest != w) this.WidthRequest = w;
            CustomLayout.SetLayoutBounds(this, new Rectangle(0, 0, w, h));
            if (vm != null && ParentPage != null)
            {
                // The first binding creates one label per visible field; later bindings keep those
                // labels and only rebind them in the same order.
                if (this.Children.Count == 0)
                    addChildren(vm, ParentPage);
                else
                    updateBindings(vm, ParentPage);
                drawCell(0, 0, w, h);
            }
            else
                this.Dispose();
        }

        /// <summary>
        /// Hidden and null fields are skipped before i advances, so i counts visible columns only,
        /// and ColumnSize(i) positions the labels by that count.
        /// </summary>
        private void addChildren(List<Field> vm, RecordListView parentPage)
        {
            if (vm == null || parentPage == null)
                return;
            int i = 0;
            foreach (Field item in vm)
            {
                if (item != null)
                {
                    Rectangle r = ParentPage.ColumnSize(i);
                    var lf = item as ListField;
                    if (lf != null && !lf.ToShow) continue;
                    var pf = item as PageField;
                    if (pf != null && !pf.ToShow) continue;
                    double widthRequest = r.Width;
                    // Each title label is a single centered line, sized to its column and painted
                    // in the header color.
                    Label lbl = new Label() { FontFamily = Theme.DefaultFontFamily, FontSize = ParentPage.fontSize, BindingContext = item, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, MaxLines = 1,  WidthRequest = widthRequest, HeightRequest = r.Height, BackgroundColor = parentPage.HeaderColor  };
                    this.Children.Add(lbl);
                    ++i;
                }
            }
        }

        /// <summary>
        /// Uses the same counting rule as addChildren and rebinds label i to visible field i,
        /// stopping once the existing labels run out.
        /// </summary>
        private void updateBindings(List<Field> vm, RecordListView parentPage)
        {
            if (vm == null || parentPage == null)
                return;
            int i = 0;
            foreach (Field item in vm)
            {
                if (item == null)
                    continue;
                if ((item as ListField)?.ToShow == false || (item as PageField)?.ToShow == false)
                    continue;
                if (i >= this.Children.Count)
                    break;
                if (this.Children.ElementAt(i) is Label lbl)
                    lbl.BindingContext = item;
                ++i;
            }
        }

        private void drawCell(double x, double y, double width, double height)
        {
            if (BindingContext == null || ParentPage == null)
                return;
            CustomLayout.DoNotUpdateLayout = false;
            int i = 0;
            if (this.HeightRequest != height) this.HeightRequest = height;
            if (this.WidthRequest != width) this.WidthRequest = width;
            CustomLayout.SetLayoutBounds(this, new Rectangle(0, 0, width, height));
            double h = ParentPage.HeaderHeight;
            foreach (View childView in this.Children)
            {
                // ColumnSize(i) is read for every child, but i advances only for Label children.
                Rectangle r = ParentPage.ColumnSize(i);
                double widthRequest = r.Width;
                CustomLayout.SetLayoutBounds(childView, r);
                if (childView is Label lbl)
                {
                    double left = r.X;
                    CustomLayout.SetLayoutBounds(childView, new Rectangle(left, r.Y, widthRequest, r.Height));
                    if (lbl.WidthRequest != widthRequest) lbl.WidthRequest = widthRequest;
                    if (lbl.HeightRequest != h) lbl.HeightRequest = h;
                    if (lbl.FontSize != ParentPage.fontSize) lbl.FontSize = ParentPage.fontSize;
                    if (lbl.BindingContext is Field f)
                    {
                        // The title falls back to ColumnName when Title is null or empty, and Text
                        // is assigned only when it differs.
                        string title = !string.IsNullOrEmpty(f.Title) ? f.Title : f.ColumnName;
                        if (!(lbl.Text?.Equals(title) ?? false))
                            lbl.Text = title;
                    }

                    ++i;
                }
            }
            CustomLayout.DoNotUpdateLayout = false;
        }

        /// <summary>
        /// Re-runs drawCell at the parent's current width and header height, then forces the layout
        /// to arrange again.
        /// </summary>
        internal void Redraw()
        {
            if (ParentPage == null)
                return;
            this.drawCell(0, 0, ParentPage.ViewWidth, ParentPage.HeaderHeight);
            ForceLayout();
        }

        /// <summary>
        /// Unbinds and disposes every child, clears the children, then drops the header's own
        /// binding context.
        /// </summary>
        public void Dispose()
        {
            if (Children != null)
            {
                foreach (var view in Children)
                {
                    view.BindingContext = null;
                    if (view is IDisposable d)
                        d.Dispose();
                }
                Children.Clear();
            }
            this.BindingContext = null;
        }
    }

    /// <summary>
    /// Defines points of view for columns-splitter
    /// </summary>
    public class TableModeLayout : CustomLayout, ISplittable
    {
        public TableModeLayout()
        {
            HorizontalOptions = LayoutOptions.Fill;
            VerticalOptions = LayoutOptions.Fill;
        }

        /// <summary>
        /// Moves the splitter arrows 
        /// </summary>
        /// <param name="delta">the move delta</param>
        /// <param name="element">the element tp move</param>
        public void UpdatePanesPosition(double delta, object element = null)
        {
            // A 1 ms linear translation makes the splitter follow the drag almost at once.
            if (element is Splitter sp)
                sp.TranslateTo(delta, 0, 1, Easing.Linear);
        }

        /// <summary>
        /// Moves the splitter position
        /// </summary>
        /// <param name="delta">the amount to move</param>
        /// <param name="element">the object to move</param>
        public void MovePanePosition(double delta, object element = null)
        {
            var sp = element as Splitter;
            Field f = sp?.BindingContext as Field;
            // Only a RecordListView found as the nearest ContentPage ancestor gets resized.
            RecordListView tableView = getPageView() is RecordListView rlv ? rlv : null;
            if (f != null && tableView != null)
            {
                // The resize runs on the main thread, after which the splitter's translation is
                // reset to 0.
                Device.BeginInvokeOnMainThread(() =>
                {
                    tableView.ResizeCell(f, delta);
                    UpdatePanesPosition(0, sp);
                });
            }
        }

        /// <summary>
        /// Asserts whether allow the panes to be moved
        /// </summary>
        /// <param name="delta">the amount</param>
        /// <param name="element">the element to be moved</param>
        /// <returns></returns>
        public bool CanMovePosition(double delta, object element = null)
        {
            Field f = (element as Splitter)?.BindingContext as Field;
            CatalogListView tableView = getPageView() is CatalogListView cltv ? cltv : null;
            // A move is allowed when there is no bound field, no CatalogListView ancestor, or when
            // that page approves the resize.
            return f == null || tableView == null || tableView.CanResizeCell(f, delta);
        }

        private ContentPage getPageView()
        {
            Element p = Parent;
            // Climbs the parent chain until it reaches a ContentPage or the root, and returns null
            // when the layout is not hosted in a page.
            while (p != null && !(p is ContentPage))
                p = p?.Parent;
            return p as ContentPage;
        }

    }

    /// <summary>
    /// This class exists only because I wan't able to control the scroll with the keyboard arrows, so I have to do it manually
    /// </summary>
    public class TableScrollView : ScrollView
    {
        /// <summary>
        /// Scrolls by the given amounts
        /// </summary>
        /// <param name="dx">the delta to scroll on the x axis</param>
        /// <param name="dy">the delta to scroll on the y axis</param>
        public void ScrollBy(double dx, double dy)
        {
            // Scrolls relative to the current offset without animation, so dx 40 at ScrollX 100
            // targets x 140; the returned task is not awaited.
            if (!canScroll) return;
            double x = dx + this.ScrollX;
            double y = dy + this.ScrollY;
            this.ScrollToAsync(x, y, false);
        }

        private bool canScroll
        {
            get
            {
                CatalogListView page = findPage();
                // Allowed when there is no CatalogListView ancestor or that page enables
                // horizontal scrolling; the same check gates both axes.
                return page == null || page.HorizontalScrollEnabled;
            }
        }

        /// <summary>
        /// Returns the header's height
        /// </summary>
        /// <returns></returns>
        public double HeaderHeight()
        {
            // Returns -1 when no CatalogListView ancestor exists.
            return findPage() is CatalogListView page ? page.HeaderHeight : -1;
        }

        /// <summary>
        /// Hides the header
        /// </summary>
        public void HideHeaderExpand()
        {
            CatalogListView page = findPage();
            if (page != null)
                page.HideSplitters();
        }

        private CatalogListView findPage()
        {
            Element p = Parent;
            while (p != null && !(p is CatalogListView))
                p = p.Parent;
            return p as CatalogListView;
        }
    }
}
