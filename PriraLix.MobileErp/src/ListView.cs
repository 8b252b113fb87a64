/*
 * Extends the Xamarin.Forms list so it keeps its own registries of row cells, visible cells, menu
 * cells, table cells, carousel cells and a pool of freed row cells for reuse. SetupContent and
 * UnhookContent keep these registries in step with the platform list. GetFreeCell, FreeCell and
 * FreeList move row cells between the active registry and the pool. Width changes, binding-context
 * changes and the Scrollable property drive resizing, row-height recalculation, swipe-view setup
 * and swipe reset across the registries. Swipe queries scan the registered cells, and DisposeList
 * disposes the cells and then drops most registries, which the null checks elsewhere then skip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class ListView : Xamarin.Forms.ListView
    {
        public const int CellsCacheSize = 30;

        /// <summary>
        /// Bindable flag that OnSizeAllocated sets false on the first allocation and true on later
        /// width changes, when the first registered cell is a ListCell.
        /// </summary>
        public bool RedrawCells
        {
            get { return (bool)GetValue(RedrawCellsProperty); }
            set { SetValue(RedrawCellsProperty, value); }
        }

        /// <summary>
        /// Calls ResizeCell(0, 0) on each tracked cell in every registry; the zeros are passed
        /// through as-is, so their meaning belongs to each cell. Registries that DisposeList has
        /// set to null are skipped.
        /// </summary>
        internal void RedrawListCells()
        {
            if (ListCells != null)
            {
                foreach (var c in ListCells.Where(c => c is ListCell))
                {
                    (c as ListCell).ResizeCell(0, 0);
                }
            }

            if (VisibleCells != null)
            {
                foreach (var c in VisibleCells.Where(c => c is ListCell))
                {
                    (c as ListCell).ResizeCell(0, 0);
                }
            }

            if (MenuCells != null)
            {
                foreach (var c in MenuCells.Where(c => c is MenuCell))
                {
                    (c as MenuCell).ResizeCell(0, 0);
                }
            }

            if (FreeCells != null)
            {
                foreach (var c in FreeCells.Where(c => c != null))
                {
                    c.ResizeCell(0, 0);
                }
            }

            if (TableListCells != null)
            {
                foreach (var tlc in TableListCells)
                {
                    tlc.ResizeCell(0, 0);
                }
            }

            if (CarouselCells != null)
            {

                foreach (var tlc in CarouselCells)
                {
                    tlc.ResizeCell(0, 0);
                }
            }
        }

        /// <summary>
        /// Change callback for ScrollableProperty. A non-bool value is only logged, and when
        /// Scrollable turns false on any platform but UWP, RemoveSwipes resets open swipes.
        /// </summary>
        private static void ScrollablePropertyChanged(BindableObject obj, object o, object n)
        {
            if (!(n is bool))
                Logger.AddMessageToLog("ListCell ScrollablePropertyChanged received not bool value", false, false, false);

            if ((obj as ListView) is ListView cell && n is bool value)
            {
                if (Device.RuntimePlatform != Device.UWP && !value)
                    cell.RemoveSwipes();
            }
        }

        public bool Scrollable
        {
            get { return (bool)GetValue(ScrollableProperty); }
            set { SetValue(ScrollableProperty, value); }
        }

        /// <summary>
        /// The base list reports no image size; RecordListListView overrides it with its parent's
        /// gallery image size.
        /// </summary>
        public virtual double ImageSize
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Filled by SetupContent and GetFreeCell, emptied by FreeCell, FreeList and disposal, and
        /// set to null by DisposeList.
        /// </summary>
        public List<Cell> ListCells { get; private set; } = new List<Cell>();

        public List<Cell> VisibleCells { get; private set; } = new List<Cell>();

        public List<Cell> MenuCells { get; private set; } = new List<Cell>();

        public List<TableListCell> TableListCells { get; private set; } = new List<TableListCell>();

        /// <summary>
        /// Pool of released row cells that GetFreeCell reuses before creating new ones.
        /// </summary>
        public List<ListCell> FreeCells { get; private set; } = new List<ListCell>();

        public List<CarouselCell> CarouselCells { get; private set; } = new List<CarouselCell>();

        /// <summary>
        /// Zero means no width has been allocated yet, which OnSizeAllocated treats as the first
        /// allocation.
        /// </summary>
        private double prevWidth;

        public ListView(ListViewCachingStrategy caching = ListViewCachingStrategy.RetainElement) : base(caching)
        {
            prevWidth = 0;
            CanSwipe = true;
            SeparatorVisibility = SeparatorVisibility.None;
        }

        /// <summary>
        /// disposeAllLists must run first because it reads the registries; afterwards four of them
        /// are set to null, while VisibleCells and FreeCells stay as empty lists.
        /// </summary>
        public virtual void DisposeList()
        {
            disposeAllLists();
            ItemsSource = null;
            ListCells = null;
            TableListCells = null;
            CarouselCells = null;
            MenuCells = null;

        }

        /// <summary>
        /// When the context is a RecordListViewModel with DisposeDesignCells set, every ListCell is
        /// disposed outright; otherwise disposeListOfCell decides per cell. Each list is emptied
        /// after its cells are handled, and table cells are disposed unconditionally.
        /// </summary>
        internal void disposeAllLists()
        {
            var disposeDesignCells = (BindingContext as RecordListViewModel)?.DisposeDesignCells ?? false;
            disposeListOfCell(ListCells?.Where(c => c is ListCell), disposeDesignCells);
            ListCells?.Clear();
            disposeListOfCell(FreeCells?.Where(c => c != null), disposeDesignCells);
            FreeCells?.Clear();
            disposeListOfCell(CarouselCells, disposeDesignCells);
            CarouselCells?.Clear();
            disposeListOfCell(MenuCells, disposeDesignCells);
            MenuCells?.Clear();
            disposeListOfCell(VisibleCells, disposeDesignCells);
            VisibleCells?.Clear();

            if (TableListCells != null)
            {
                foreach (var tlc in TableListCells)
                {
                    tlc.Dispose();
                }
                TableListCells.Clear();
            }
        }


        /// <summary>
        /// Pools the cell only if it was removed from ListCells, so this path cannot pool a cell
        /// twice; a null cell or a dropped pool is ignored.
        /// </summary>
        public void FreeCell(Cell cell)
        {
            if (FreeCells == null || cell == null) return;
            if (ListCells != null && ListCells.Remove(cell))
            {
                FreeCells.Add(cell as ListCell);
            }
        }

        /// <summary>
        /// Unbinds every ListCell in ListCells, then any ListCell in MenuCells, moves them into the
        /// pool and empties both registries.
        /// </summary>
        public void FreeList()
        {
            if (ListCells == null) return;
            foreach (var cell in ListCells.Where(c => c is ListCell))
            {
                cell.BindingContext = null;
                FreeCells.Add(cell as ListCell);
            }
            ListCells.Clear();

            foreach (var cell in MenuCells.Where(c => c is ListCell))
            {
                cell.BindingContext = null;
                FreeCells.Add(cell as ListCell);
            }
            MenuCells.Clear();
        }

        /// <summary>
        /// After the base setup, records the cell in the registry for its type; the Contains checks
        /// keep a cell registered once even when it is set up again for another index.
        /// </summary>
        protected override void SetupContent(Cell content, int index)
        {
            base.SetupContent(content, index);
            if (content is ListCell && ListCells != null && !ListCells.Contains(content))
            {
                ListCells?.Add(content);
            }
            else if (content is TableListCell && TableListCells != null && !TableListCells.Contains(content as TableListCell))
            {
                TableListCells?.Add(content as TableListCell);
            }
            else if (content is MenuCell)
            {
                AddMenuCells(content as MenuCell);
            }
        }

        /// <summary>
        /// While ListCells exists the content is removed from it whatever its type, and the table
        /// and menu branches are reached only after ListCells has been set to null.
        /// </summary>
        protected override void UnhookContent(Cell content)
        {
            base.UnhookContent(content);
            if (ListCells != null)
            {
                ListCells.Remove(content);
            }
            else if (content is TableListCell && TableListCells != null && !TableListCells.Contains(content as TableListCell))
            {
                TableListCells.Remove(content as TableListCell);
            }
            else if (content is MenuCell)
            {
                MenuCells?.Remove(content);
            }
        }

        /// <summary>
        /// Null and already-listed cells are ignored, so each cell appears at most once.
        /// </summary>
        public void AddVisibleCell(Cell cell)
        {
            if (cell != null && !VisibleCells.Contains(cell))
            {
                VisibleCells.Add(cell);
            }
        }

        public void AddMenuCells(MenuCell cell)
        {
            if (cell != null && !MenuCells.Contains(cell))
            {
                MenuCells.Add(cell);
            }
        }

        public void RemoveVisibleCell(ListCell cell)
        {
            if (cell != null && VisibleCells.Contains(cell))
            {
                VisibleCells.Remove(cell);
            }
        }

        /// <summary>
        /// Not forced, so a ListCell is disposed only when neither it nor this list has a binding
        /// context; other cells are just unbound.
        /// </summary>
        public void ClearVisibleCells()
        {
            disposeListOfCell(VisibleCells);
            VisibleCells?.Clear();
        }

        public static BindableProperty ItemTappedCommandProperty =
    BindableProperty.Create("ItemTappedCommand", typeof(ICommand), typeof(ListView));

        public ICommand ItemTappedCommand
        {
            get { return (ICommand)GetValue(ItemTappedCommandProperty); }
            set { SetValue(ItemTappedCommandProperty, value); }
        }

        /// <summary>
        /// Example: the first call with width 360 finds prevWidth 0, resizes each resizable row
        /// cell to 360 by RowHeight and sets RedrawCells false; a later width of 640 resizes to
        /// 640, sets RedrawCells true and resizes menu cells with 0, 0; a repeated 640 returns
        /// right after the base call.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (prevWidth == width)
                return;

            bool first = prevWidth == 0;
            prevWidth = width;

            if (ListCells != null)
            {
                foreach (var cell in ListCells)
                {
                    if (cell is IResizableCell rCell)
                        rCell.ResizeCell(width, RowHeight);
                }

                if (ListCells.Count > 0 && ListCells.ElementAt(0) is ListCell)
                    RedrawCells = !first;
            }

            if (!first && MenuCells != null && MenuCells.Count > 0)
            {
                foreach (var cell in MenuCells.Where(c => c is MenuCell))
                {
                    ((MenuCell)cell).ResizeCell(0, 0);
                }
            }
        }

        /// <summary>
        /// A RecordListViewModel context registers the list with ListCell, creates swipe views and
        /// recomputes row height. A null context unregisters it and disposes swipe views only when
        /// a RecordListView ancestor exists; other contexts change nothing here.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is RecordListViewModel slvm)
            {
                ListCell.AddParentList(this);
                if (slvm.Items != null && slvm.Items.Count > 0)
                {
                    var item = slvm.Items[0];
                }

                ListCell.CreateSwipeViews();
                RecalculateRowHeight();
            }
            else
            {
                if (BindingContext == null)
                {
                    ListCell.RemoveParentList(this);
                    if (getParentList() != null)
                        ListCell.DisposeSwipeViews();
                }
            }

        }

        /// <summary>
        /// Walks up the Parent chain to the nearest RecordListView, returning null when there is
        /// none.
        /// </summary>
        private RecordListView getParentList()
        {
            Element p = Parent;
            while (p != null)
            {
                if (p is RecordListView)
                    break;
                p = p?.Parent;
            }
            return p as RecordListView;
        }

        public void ScrollToStartPosition()
        {
            var parentView = getParentList();
            if (parentView != null)
                parentView.ScrollToStartPosition(false);
        }

        /// <summary>
        /// A cell is disposed only when forced or when neither it nor this list has a binding
        /// context, and only if it is a ListCell; thanks to the continue a disposed cell keeps its
        /// context, while every other cell is set to null. Example: unforced, a bound ListCell in
        /// an unbound list is unbound, not disposed.
        /// </summary>
        private void disposeListOfCell(IEnumerable<BindableObject> list, bool forceToDispose = false)
        {
            if (list != null)
            {
                foreach (var c in list)
                {
                    if (forceToDispose || (c.BindingContext == null && BindingContext == null))
                    {
                        if (c is ListCell lc)
                        {
                            lc.Dispose();
                            continue;
                        }
                    }
                    c.BindingContext = null;
                }
            }
        }

        /// <summary>
        /// Only a non-null ItemsSource triggers the recalculation.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (ItemsSourceProperty.PropertyName.Equals(propertyName) && ItemsSource != null)
            {
                RecalculateRowHeight();
            }
        }

        /// <summary>
        /// MaxRow is refreshed first because CellHeight reads it; a non-positive result, such as
        /// the -1 for other contexts, leaves RowHeight unchanged. Exceptions are logged and
        /// swallowed.
        /// </summary>
        internal void RecalculateRowHeight()
        {
            try
            {
                MaxRow = (BindingContext as RecordListViewModel)?.GetMaxRowNumber() ?? 0;
                var ch = CellHeight;
                if (ch > 0)
                    RowHeight = ch;
            }
            catch (Exception e)
            {
                Logger.AddErrorToLog(e, false);
            }
        }



        internal int MaxRow { get; set; }

        /// <summary>
        /// Returns -1 for contexts that are not a RecordListViewModel or are a ChooseListViewModel,
        /// and a screen-based height in design mode. Otherwise it adds one first-line height,
        /// MaxRow - 1 further line heights, the padding, two border widths and two inner paddings;
        /// MaxRow 3 gives the first line plus two line heights.
        /// </summary>
        public virtual int CellHeight
        {
            get
            {
                if (!(BindingContext is RecordListViewModel record) || BindingContext is ChooseListViewModel)
                    return -1;

                if (record.DesignModeEnabled)
                {
                    var layoutBounds = CustomLayout.GetLayoutBounds(this);
                    return (int)(layoutBounds.Y > 0 ? DependencyService.Get<ISystemMethods>().ScreenHeight - layoutBounds.Y - ToolbarView.BarHeight :
                        DependencyService.Get<ISystemMethods>().ScreenHeight * ToolbarView.BarHeight * 5);
                }


                var height = (MaxRow - 1) * Theme.ListCellViewLineHeightSize + Theme.ListCellViewFirstLineHeightSize;
                var padding = ListCell.Padding + 2 * ListCell.BorderWidth;
                return (int)(height + padding + Theme.ListInnerPadding * 2);
            }
        }

        public static BindableProperty RedrawCellsProperty =
            BindableProperty.Create("RedrawCells", typeof(bool), typeof(ListView), false);

        /// <summary>
        /// Defaults to true; every change passes through ScrollablePropertyChanged.
        /// </summary>
        public static BindableProperty ScrollableProperty =
            BindableProperty.Create("Scrollable", typeof(bool), typeof(ListView), true, propertyChanged: ScrollablePropertyChanged);

        /// <summary>
        /// For table cells only the first inner cell is reset; entries that are not ListCells, or
        /// table cells without inner cells, arrive as null and are skipped.
        /// </summary>
        public void RemoveSwipes()
        {
            if (ListCells != null)
            {
                foreach (Cell c in ListCells)
                {
                    setNoneSwipeState(c as ListCell);
                }
            }

            if (VisibleCells != null)
            {

                foreach (Cell c in VisibleCells)
                {
                    setNoneSwipeState(c as ListCell);
                }
            }

            if (TableListCells != null)
            {
                foreach (TableListCell tlc in TableListCells)
                {
                    var c = tlc?.ListOfCells != null && tlc.ListOfCells.Count > 0 ? tlc.ListOfCells[0] : null;
                    setNoneSwipeState(c);
                }
            }
        }

        /// <summary>
        /// Cells already at None or still mid-swipe are left untouched.
        /// </summary>
        private void setNoneSwipeState(ListCell c)
        {
            if (c != null && c.SwipeState != SwipeState.None && !c.SwipeInProgress)
                c.SetNoneSwipeState();
        }

        public bool CanSwipe { get; set; }

        /// <summary>
        /// The row scan stops at the first entry that is not a ListCell; for table cells only the
        /// first inner cell is checked.
        /// </summary>
        public bool Swiped
        {
            get
            {
                if (ListCells != null)
                {
                    foreach (Cell c in ListCells)
                    {
                        if (!(c is ListCell))
                            break;
                        if ((c as ListCell).SwipeState != SwipeState.None)
                            return true;
                    }
                }
                if (TableListCells != null)
                {
                    foreach (TableListCell c in TableListCells)
                    {
                        var swipeCell = c?.ListOfCells?.FirstOrDefault();
                        if (swipeCell != null && swipeCell.SwipeState != SwipeState.None)
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Design mode checks only the first row cell and the first inner cell of the first table
        /// cell; otherwise it scans like Swiped and returns the first non-None state.
        /// </summary>
        public SwipeState SwipeState
        {
            get
            {
                if (BindingContext is RecordListViewModel rvm && rvm.DesignModeEnabled)
                {
                    if (ListCells?.FirstOrDefault() is ListCell lc && lc.SwipeState != SwipeState.None)
                    {
                        return lc.SwipeState;
                    }
                    else if (TableListCells?.FirstOrDefault()?.ListOfCells?.FirstOrDefault() is ListCell tc && tc.SwipeState != SwipeState.None)
                    {
                        return tc.SwipeState;
                    }
                }
                else
                {
                    if (ListCells != null)
                    {
                        foreach (Cell c in ListCells)
                        {
                            if (!(c is ListCell))
                                break;
                            if ((c as ListCell).SwipeState != SwipeState.None)
                                return (c as ListCell).SwipeState;
                        }
                    }
                    if (TableListCells != null)
                    {
                        foreach (TableListCell c in TableListCells)
                        {
                            var swipeCell = c?.ListOfCells?.FirstOrDefault();
                            if (swipeCell != null && swipeCell.SwipeState != SwipeState.None)
                                return swipeCell.SwipeState;
                        }
                    }
                }
                return SwipeState.None;
            }
        }

        public int CellsInRow
        {
            get { return (int)GetValue(CellsInRowProperty); }
            set { SetValue(CellsInRowProperty, value); }
        }

        public GalleryViewMode GalleryImageState
        {
            get { return (GalleryViewMode)GetValue(GalleryImageStateProperty); }
            set { SetValue(GalleryImageStateProperty, value); }
        }

        /// <summary>
        /// Same scan as Swiped, but looks for a mid-swipe cell other than the given one.
        /// </summary>
        public bool OtherSwipeInProgress(ListCell cell)
        {
            if (ListCells != null)
            {
                foreach (Cell c in ListCells)
                {
                    if (!(c is ListCell))
                        break;
                    if ((c as ListCell).SwipeInProgress && c != cell)
                        return true;
                }
            }
            if (TableListCells != null)
            {
                foreach (TableListCell c in TableListCells)
                {
                    var swipeCell = c?.ListOfCells?.FirstOrDefault();
                    if (swipeCell != null && swipeCell.SwipeInProgress && swipeCell != cell)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Always creates a new table cell, registering it unless TableListCells has been dropped.
        /// </summary>
        public TableListCell GetFreeTableListCell()
        {
            TableListCell c = new TableListCell(this);
            TableListCells?.Add(c);
            return c;
        }
        /// <summary>
        /// Reuses the first pooled cell unless the pool is empty or the context is in design mode;
        /// either way the cell ends up in ListCells.
        /// </summary>
        public ListCell GetFreeCell()
        {
            ListCell c = null;
            if (FreeCells != null && FreeCells.Count > 0 && (BindingContext as BaseViewModel)?.DesignModeEnabled != true)
            {
                c = FreeCells[0];
                FreeCells.Remove(c);
                ListCells?.Add(c);
            }
            else
            {
                c = new ListCell(this);
                ListCells?.Add(c);
            }
            return c;
        }

        public bool IsMultiSelection
        {
            get
            {
                var parentView = getParentList();
                return parentView != null && parentView.MultipleSelection;
            }
        }

        public bool ManualScrolled { get; set; }

        /// <summary>
        /// A cell whose context is not a ListRecord passes null to the view model.
        /// </summary>
        public void StartMultiSelection(ListCell cell)
        {
            if (BindingContext is RecordListViewModel vm)
            {
                vm.SetMultipleSelection(cell?.BindingContext as ListRecord);
            }
        }

        public static BindableProperty CellsInRowProperty =
            BindableProperty.Create("CellsInRow", typeof(int), typeof(ListView), 1);

        public static BindableProperty GalleryImageStateProperty =
            BindableProperty.Create("GalleryImageState", typeof(GalleryViewMode), typeof(ListView), GalleryViewMode.ImageUp);
    }
}
