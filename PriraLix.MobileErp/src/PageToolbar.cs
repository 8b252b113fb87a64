/*
 * Manages a collapsible, multi-row bar of page command buttons. The root CustomLayout holds two
 * children: first a vertical scroll view whose inner CustomLayout contains one PageToolbarButton
 * per CommandLink, then a movable expand button. UpdateBindingContext syncs buttons with the view
 * model's command list. updatePageToolBarSize derives button size, font size and maximumHeight
 * from the available width and height, and LayoutView places the bar collapsed or expanded at a
 * stored origin. The expand button flips `expanded` and animates the height in steps through
 * ChangeHeightBy. In design mode, expanding also attaches drag logic and a design commands panel
 * beside the bar, and collapsing removes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Windows.Input;
using Xamarin.Essentials;

namespace PriraLix.MobileErp
{
    public class PageToolbar : BindableObject, IDisposable
    {

        /// <summary>
        /// Six buttons per row on UWP or when the device is not in portrait orientation, otherwise
        /// four. The orientation is read on every call, so the value can change between calls.
        /// </summary>
        internal static int maxItemsInLine
        {
            get
            {
                if (Device.RuntimePlatform == "UWP" || !DependencyService.Get<ISystemMethods>().OrientationPortrait)
                    return maxItemsLandscape;

                return maxItemsPortrait;
            }
        }


        private const int maxItemsPortrait = 4;
        internal const int maxItemsLandscape = 6;
        private static Color selectedColor = Color.FromHex(Theme.PopupPressedTintColorStr);
        /// <summary>
        /// Without icons the height is 70% of the bar height. With icons it is a share of the
        /// screen height (12% on UWP, 5% on tablets, 10% otherwise), never less than BarHeight.
        /// Example: a phone with screen height 800 gives 80, which is used if BarHeight is 50.
        /// </summary>
        private double buttonHeight
        {
            get
            {
                return noIcons ? ToolbarView.BarHeight * 0.7 : Math.Max((Device.RuntimePlatform == "UWP" ? 0.12 : (Device.Idiom == TargetIdiom.Tablet ? 0.05 : 0.1)) * DependencyService.Get<ISystemMethods>().ScreenHeight, ToolbarView.BarHeight);
            }
        }

        internal const int expandButtonSize = 20;


        /// <summary>
        /// A hidden expand button counts as 1 rather than 0, so height sums always keep a thin
        /// strip for it.
        /// </summary>
        private int expandButtonHeight
        {
            get
            {
                return expandButton?.IsVisible == true ? expandButtonSize : 1;
            }
        }

        /// <summary>
        /// True for any parent that is not a PageView; otherwise follows the display setting. When
        /// false the bar sits below content, grows upward, and the expand button moves to its top
        /// edge.
        /// </summary>
        internal bool onTop
        {
            get { return !(parentPage is PageView) || DisplaySettings.PageToolbarPosition == ViewPosition.Top; }
        }
        internal static int spacing = (Device.RuntimePlatform == "UWP" ? 3 : 1);

        private ContentPage parentPage;
        private CustomLayout pageToolBar;
        private MoveableIconButton expandButton;
        internal bool expanded = false;
        /// <summary>
        /// Full expanded height (scroll height plus expand strip), set in updateExpandedToolBar;
        /// used as the expand target and the upper bound in ChangeHeightBy.
        /// </summary>
        private double maximumHeight;

        private bool noIcons = false;
        /// <summary>
        /// Origin last passed to LayoutView; every layout pass positions the root relative to it.
        /// </summary>
        private double startX;
        private double startY;
        /// <summary>
        /// Size last passed to updatePageToolBarSize, reused when the bar is re-sized without new
        /// dimensions.
        /// </summary>
        private double prevWidth;
        private double prevHeight;
        private string moveButtonIcon = "tollbarMoveIcon";
        private DraggableClass designLogic;
        /// <summary>
        /// Starts at the minimum; recalculateCommandsScrollHeight replaces it once a design panel
        /// exists.
        /// </summary>
        private double _designCommandsScrollHeight = commandsMinumumSize;
        private static readonly double commandsMinumumSize = DesignCommandsScroll.ItemHeight * 2;
        /// <summary>
        /// Number of steps a full expand or collapse takes; partial animations use proportionally
        /// fewer.
        /// </summary>
        private int animationTicks = 12;
        private bool designModeStarted;
        private DesignCommandsScroll designCommandsScroll;

        /// <summary>
        /// Builds the visual tree at once. A null parent leaves parentPage unset, so
        /// view-model-dependent members behave as if there were no view model.
        /// </summary>
        public PageToolbar(ContentPage parent, bool hasIcons = true)
        {
            noIcons = !hasIcons;
            createPageToolBar();
            if (parent != null)
                parentPage = parent;
        }

        /// <summary>
        /// Adding is a no-op if the root is already a child. An index outside 0..Count-1, including
        /// the default -1, appends. Removing only happens when present.
        /// </summary>
        internal void AddRemovePageToolbar(Layout<View> parent, bool add, int index = -1)
        {
            if (parent != null)
            {
                var toolbar = pageToolBar;
                if (add)
                {
                    if (!parent.Children.Contains(toolbar))
                    {
                        if (index >= 0 && index < parent.Children.Count)
                            parent.Children.Insert(index, toolbar);
                        else
                            parent.Children.Add(toolbar);
                    }
                }
                else if (parent.Children.Contains(toolbar))
                {
                    parent.Children.Remove(toolbar);
                }
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        /// <summary>
        /// Reads commands from the page's BaseViewModel. noIcons becomes true only for a non-null
        /// list with no icon; a null list leaves it false because null == false is false.
        /// </summary>
        public void UpdateBindingContext()
        {
            if (((parentPage?.BindingContext as BaseViewModel) is BaseViewModel bvm))
            {
                var designMode = bvm.DesignModeEnabled;
                var items = bvm.PageToolbarCommands;

                noIcons = items?.Any(c => !string.IsNullOrEmpty(c?.MenuItemIcon)) == false;
                // The list overload also sets expand visibility; the assignment below runs after
                // and overrides it with the stricter canMove and design-mode rule.
                UpdateBindingContext(items);
                if (expandButton != null)
                {
                    // Parsed as (items non-null and more than one row and canMove) or designMode,
                    // so design mode always shows the button.
                    expandButton.IsVisible = items != null && (items.Count > maxItemsInLine && canMove) || designMode;
                }

                // Design mode re-sizes with the stored dimensions, then re-lays out drag logic and
                // the design panel against the new sizes.
                if (designMode)
                {
                    updatePageToolBarSize(prevWidth, prevHeight);
                    if (designLogic != null)
                        designLogic.Layout();

                    if (designCommandsScroll != null)
                    {
                        updateDesignCommandsScroll(true);
                    }

                }

                if (App.IsDesignApp && bvm is PageViewModel)
                {
                    AddRemoveDesignEvents(designMode);
                }
            }
        }

        /// <summary>
        /// Adding attaches one DropGestureRecognizer to each button in the first row only, skipping
        /// buttons that already have one so repeated calls don't stack handlers. Removing walks
        /// every command button, unhooks the handler and drops the recognizer.
        /// </summary>
        private void AddRemoveDesignEvents(bool add)
        {
            var tlbarScrollCustomLayout = toolbarScroll?.Children?.FirstOrDefault(c => c is CustomLayout) as CustomLayout;
            if (add)
            {
                var tollbarButtons = tlbarScrollCustomLayout?.Children?.Where(bb => isCommandButton(bb))?.Cast<IconButton>()?.Take(maxItemsInLine);
                if (tollbarButtons != null)
                {
                    foreach (var button in tollbarButtons)
                    {
                        if (!button.GestureRecognizers.Any(g => g is DropGestureRecognizer))
                        {
                            var drop = new DropGestureRecognizer() { AllowDrop = true };
                            drop.DragOver += nonDesignableToolbarDragOver;
                            button.GestureRecognizers.Add(drop);
                        }
                    }
                }
            }
            else
            {
                var tollbarButtons = tlbarScrollCustomLayout?.Children?.Where(bb => isCommandButton(bb))?.Cast<IconButton>();
                if (tollbarButtons != null)
                {
                    foreach (var button in tollbarButtons)
                    {
                        var drop = button.GestureRecognizers.FirstOrDefault(g => g is DropGestureRecognizer) as DropGestureRecognizer;
                        if (drop != null)
                        {
                            drop.DragOver -= nonDesignableToolbarDragOver;
                            button.GestureRecognizers.Remove(drop);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dragging over a toolbar button asks the PageView to keep scrolling.
        /// </summary>
        private void nonDesignableToolbarDragOver(object sender, DragEventArgs e)
        {
            (parentPage as PageView)?.ScrollContiniuously(sender, false);
        }

        /// <summary>
        /// Work inside the check only runs when the list reference changes: rebind the root,
        /// re-size if the icon state flipped, and show the expand button purely by count. Filling
        /// runs every time, so a reused list with changed contents is still synced.
        /// </summary>
        public void UpdateBindingContext(List<CommandLink> big)
        {

            if (pageToolBar == null)
                return;

            if (pageToolBar.BindingContext != big)
            {
                bool nicons = big?.Any(c => !string.IsNullOrEmpty(c?.MenuItemIcon)) == false;
                pageToolBar.BindingContext = big;
                if (nicons != noIcons)
                {
                    noIcons = nicons;
                    updatePageToolBarSize(prevWidth, prevHeight);
                }

                if (expandButton != null)
                {
                    expandButton.IsVisible = big != null && big.Count > maxItemsInLine;
                }

            }

            fillExpandedPagetoolbar(big);
        }



        /// <summary>
        /// Collapsed height is one button row plus the expand strip. The optional reduction uses
        /// integer division: 20/2 = 10, but 1/2 = 0. Example: button height 80 with a visible
        /// expand button gives 100, or 90 with the flag.
        /// </summary>
        internal double ReducedHeight(bool reduceExpandButtonHeight = false)
        {
            return buttonHeight + expandButtonHeight + (reduceExpandButtonHeight ? -(expandButtonHeight / 2) : 0);
        }

        /// <summary>
        /// A null binding context gives false; an empty list counts as visible only in design mode.
        /// </summary>
        internal bool IsVisble()
        {
            var itms = (pageToolBar?.BindingContext as List<CommandLink>);
            return itms != null && (itms.Count > 0 || IsDesignMode);
        }

        internal void ReducePageToolbar()
        {
            if (expanded)
            {
                expandButtonAction();
            }
        }

        /// <summary>
        /// The name is not used; an expanded toolbar just collapses outside design mode.
        /// </summary>
        internal void SetActiveCommandName(string cmdName)
        {

            if (expanded && !IsDesignMode)
            {
                ReducePageToolbar();
            }
        }

        /// <summary>
        /// Idempotent. Child order matters: disposeExpandedToolBar reads index 0 as the scroll view
        /// and index 1 as the expand button.
        /// </summary>
        private void createPageToolBar()
        {
            if (pageToolBar != null)
                return;

            var scrl = new PageToolbarScrollView()
            {
                Orientation = ScrollOrientation.Vertical,
                Padding = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = new CustomLayout()
            };


            pageToolBar = new CustomLayout();
            pageToolBar.Children.Add(scrl);


            pageToolBar.Children.Add(createExpandButton());
        }

        /// <summary>
        /// Created once and reused; its command toggles the expanded state.
        /// </summary>
        private IconButton createExpandButton()
        {
            if (expandButton == null)
            {
                expandButton = new MoveableIconButton(this, true, true)
                {
                    TintColor = Theme.ExpandButtonTintColor,
                    IconPosition = IconPosition.Bottom,
                    BackgroundColor = Color.Transparent,
                    IconName = moveButtonIcon,
                    WidthRequest = expandButtonSize,
                    HeightRequest = expandButtonSize,
                    IconSize = expandButtonSize,
                    Command = new Xamarin.Forms.Command(() =>
                    {
                        expandButtonAction();
                    }),
                    PressedBackgroundColor = Theme.IconButtonDefaultPressedBackgroundColor
                };
            }
            return expandButton;
        }

        /// <summary>
        /// The RecordListView is told the new state (!expanded) before the flip. The animation
        /// tasks are not awaited, so this returns while the height is still changing.
        /// </summary>
        private void expandButtonAction()
        {
            if (parentPage is RecordListView rlv)
                rlv.HideSecondaryToolbar(this, !expanded);

            if (expanded)
            {
                expanded = false;
                animateClose();
            }
            else
            {
                expanded = true;
                animateExpand();
            }
        }

        /// <summary>
        /// Counts the steps left between the current height and the target, so a restarted
        /// animation doesn't overshoot. HeightRequest is negative before it is first set, which
        /// gives the full count. Example: reduced 100, max 340, 12 ticks gives a step of 20;
        /// expanding from 180 needs (340-180)/20 = 8 ticks.
        /// </summary>
        private int calculateAnimationTicks(double height, bool expand)
        {
            var reducedHeight = ReducedHeight(false);
            if (height < 0)
                return animationTicks;

            if ((expand && height >= maximumHeight) || (!expand && height <= reducedHeight))
                return 1;


            var diffHeight = (maximumHeight - reducedHeight) / animationTicks;
            if (expand)
                return (int)((maximumHeight - height) / diffHeight);
            else return (int)((height - reducedHeight) / diffHeight);
        }

        /// <summary>
        /// ChangeHeightBy stops short of the bounds, so LayoutReduced snaps to the exact height
        /// afterwards. Design mode started by expanding is ended here.
        /// </summary>
        private async Task animateClose()
        {
            var oldBounds = CustomLayout.GetLayoutBounds(pageToolBar);
            await animateToolbar(calculateDeltaY(false));
            expanded = false;
            LayoutReduced();
            if (designModeStarted)
            {
                EndDesignMode();
            }
        }

        /// <summary>
        /// In design mode the bar is re-sized and design mode started before the final snap,
        /// because starting may change maximumHeight.
        /// </summary>
        private async Task animateExpand()
        {
            await animateToolbar(calculateDeltaY(true));

            if (IsDesignMode && !designModeStarted)
            {
                updatePageToolBarSize(prevWidth, prevHeight);
                StartDesignMode();
            }

            LayoutExpanded();
        }

        /// <summary>
        /// The step per tick is the remaining distance divided by animationTicks; it is negative
        /// when collapsing. Example: bar at 100, max 340, 12 ticks gives +20.
        /// </summary>
        private double calculateDeltaY(bool expand)
        {
            var barBounds = CustomLayout.GetLayoutBounds(pageToolBar);

            if (!expand)
            {
                return (ReducedHeight(false) - barBounds.Height) / animationTicks;
            }
            else
            {
                return (maximumHeight - barBounds.Height) / animationTicks;
            }
        }

        /// <summary>
        /// A positive step means expanding. When the bar is below content, Y moves by the opposite
        /// amount, so the bottom edge stays fixed and the bar grows upward.
        /// </summary>
        private async Task animateToolbar(Double deltaY)
        {
            var ticks = calculateAnimationTicks(pageToolBar.HeightRequest, deltaY > 0);

            for (int i = 0; i < ticks; i++)
            {
                await Task.Delay(1);
                ChangeHeightBy(deltaY, onTop ? 0 : -deltaY);
            }
        }

        /// <summary>
        /// Snaps to maximumHeight and lays out; this is where `expanded` finally becomes true after
        /// an expand animation.
        /// </summary>
        internal void LayoutExpanded()
        {
            if (pageToolBar.HeightRequest != maximumHeight)
            {
                pageToolBar.HeightRequest = maximumHeight;
            }

            updateLayouts();
            expanded = true;
        }

        /// <summary>
        /// Snaps to one row, then scrolls the bold (selected) command into that visible row.
        /// </summary>
        internal void LayoutReduced()
        {
            if (pageToolBar != null)
            {
                var reducedHeight = ReducedHeight(false);
                if (pageToolBar.HeightRequest != reducedHeight)
                {
                    pageToolBar.HeightRequest = reducedHeight;
                }
                updateLayouts();
                ScrollToSelected();
                expanded = false;
            }
        }

        /// <summary>
        /// The scroll view fills the root minus the expand strip. Scrolling is always enabled off
        /// Android. On Android it is enabled only when expanded and the content is taller than the
        /// bar plus the strip.
        /// </summary>
        private void updateLayouts()
        {
            var scrl = toolbarScroll;
            if (scrl != null)
            {
                CustomLayout.SetLayoutBounds(scrl, new Rectangle(0, 0, pageToolBar.WidthRequest, pageToolBar.HeightRequest - expandButtonHeight));
                var en = Device.RuntimePlatform != "Android" || (expanded && scrl.Content.HeightRequest > pageToolBar.HeightRequest + expandButtonHeight);
                enableScroll(en);
            }

            // A bar below content and expanded is lifted by the extra height. Example: startY 500,
            // max 340, reduced 100 gives top 260.
            var top = startY - (!onTop && expanded ? maximumHeight - ReducedHeight(false) : 0);

            CustomLayout.SetLayoutBounds(pageToolBar, new Rectangle(startX, top, pageToolBar.WidthRequest, pageToolBar.HeightRequest));
            layoutExpandedButton();
        }

        /// <summary>
        /// The origin is stored even after disposal, when the root is null and layout is skipped.
        /// </summary>
        internal void LayoutView(double x, double y)
        {

            startX = x;
            startY = y;
            if (pageToolBar == null)
                return;

            if (expanded)
            {
                LayoutExpanded();
            }
            else
            {
                LayoutReduced();
            }
        }

        /// <summary>
        /// Rejects any step that would reach or pass either bound, so animations end one step short
        /// and callers snap afterwards. yPos shifts the current Y of the root.
        /// </summary>
        internal void ChangeHeightBy(double y, double yPos)
        {
            if (pageToolBar == null || pageToolBar.HeightRequest + y <= ReducedHeight(false) || pageToolBar.HeightRequest + y >= maximumHeight)
                return;

            var newHeight = pageToolBar.HeightRequest + y;
            if (pageToolBar.HeightRequest != newHeight)
            {
                pageToolBar.HeightRequest = newHeight;
            }

            var scrl = toolbarScroll;
            if (scrl != null)
            {
                CustomLayout.SetLayoutBounds(scrl, new Rectangle(0, 0, pageToolBar.WidthRequest, pageToolBar.HeightRequest - expandButtonHeight));
            }

            var pos = CustomLayout.GetLayoutBounds(pageToolBar);

            CustomLayout.SetLayoutBounds(pageToolBar, new Rectangle(pos.X, pos.Y + yPos, pageToolBar.WidthRequest, pageToolBar.HeightRequest));
            layoutExpandedButton();
        }

        /// <summary>
        /// Needs a view model with a command list that is non-empty unless design mode is on. A
        /// change from a known, nonzero width collapses the bar and rebuilds commands before the
        /// new width is stored. Nested calls therefore pass the old width and don't re-enter this
        /// branch.
        /// </summary>
        internal void updatePageToolBarSize(double width, double height)
        {
            var bvm = parentPage?.BindingContext as BaseViewModel;
            if (bvm == null || bvm.PageToolbarCommands == null || (bvm.PageToolbarCommands.Count == 0 && !bvm.DesignModeEnabled))
                return;

            if (prevWidth != 0 && prevWidth != width)
            {

                ReducePageToolbar();
                bvm.RefreshToolbarCommands();
                if (parentPage is RecordListView rlv)
                    rlv.UpdateCatalogToolbar();
                else
                    UpdateBindingContext();
            }

            prevWidth = width;
            prevHeight = height;
            double bh = buttonHeight;
            // Width is split across at most one row of columns with spacing around each. Example:
            // width 400, 4 columns, spacing 1 gives 399/4 - 1 = 98.75.
            int itemsPerLine = bvm.PageToolbarCommands.Count > maxItemsInLine ? maxItemsInLine : bvm.PageToolbarCommands.Count;
            double bw = (width - spacing) / itemsPerLine - spacing;
            // Font scales with button height: half of FontRatio without icons, 0.2 on UWP, 0.25
            // otherwise.
            double fs = bh * ToolbarView.FontRatio * (noIcons ? 0.5 : Device.RuntimePlatform == "UWP" ? 0.2 : 0.25);
            Color clr = noIcons ? BaseViewModel.DesignDisabledColor : Color.White;
            if (clr != pageToolBar.BackgroundColor)
            {

                // The colour is applied to the inner button layout inside the scroll view, not to
                // the root.
                var scr = pageToolBar.Children.FirstOrDefault() as Xamarin.Forms.ScrollView;
                if (scr?.Content is CustomLayout innr)
                    innr.BackgroundColor = clr;
            }


            updateExpandedToolBar(bh, bw, fs, width, height);
        }

        /// <summary>
        /// First ScrollView child of the root; null once disposed.
        /// </summary>
        private ScrollView toolbarScroll => (pageToolBar?.Children?.FirstOrDefault(c => c is ScrollView))
                    as ScrollView;

        internal bool ScrollIsEnabled => toolbarScroll?.IsEnabled ?? false;

        /// <summary>
        /// Lays out every button, sizes the scroll view to the row count, and derives
        /// maximumHeight. Example: 10 buttons, 4 per row gives 3 rows; with itemHeight 80 and
        /// spacing 1 that is 243, capped so that one item height of the available height stays
        /// free.
        /// </summary>
        private void updateExpandedToolBar(double itemHeight, double itemWidth, double fontSize, double width, double height)
        {
            var scrl = toolbarScroll;
            var expandButtonHt = expandButtonHeight;


            // Design mode reserves one bar height of the available space.
            if (IsDesignMode)
                height -= ToolbarView.BarHeight;

            if (scrl != null)
            {
                updateButtonSizes(true, itemHeight, itemWidth, fontSize);

                if (scrl.Content is CustomLayout srlyt && srlyt.Children != null)
                {
                    scrl.WidthRequest = srlyt.WidthRequest = width;
                    var chcnt = srlyt.Children.Count(ch => ch is PageToolbarButton);
                    scrl.HeightRequest = srlyt.HeightRequest = (itemHeight + spacing) * (chcnt / maxItemsInLine + (chcnt % maxItemsInLine > 0 ? 1 : 0));
                    if (scrl.HeightRequest > height - itemHeight)
                        scrl.HeightRequest = height - itemHeight;

                    maximumHeight = expandButtonHt + scrl.HeightRequest;

                    // When expanded in design mode leaves less than the panel minimum below the
                    // bar, maximumHeight is cut so the panel fits above the OK/Cancel bar. Without
                    // that bar, the limit is one bar height from the bottom. The 20 matches the
                    // expand button size.
                    if (expanded && IsDesignMode && ((prevHeight - maximumHeight) - (ToolbarView.BarHeight * 2)) < commandsMinumumSize)
                    {

                        var okCancelBar = (parentPage.ChildView as CustomLayout).Children.FirstOrDefault(ch => ch is OkCancelBar);
                        var Yofokcancel = okCancelBar != null ? CustomLayout.GetLayoutBounds(okCancelBar).Y : prevHeight - ToolbarView.BarHeight;
                        maximumHeight = Yofokcancel - commandsMinumumSize - CustomLayout.GetLayoutBounds(pageToolBar).Y - 20;
                        scrl.HeightRequest = maximumHeight;
                        var h = maximumHeight + 20;
                        if (pageToolBar.HeightRequest != h)
                        {
                            pageToolBar.HeightRequest = h;
                        }
                        updateLayouts();
                    }
                }


                // Scrolling is enabled only when expanded in design mode; updateLayouts may later
                // enable it again.
                enableScroll((expanded && IsDesignMode));



                // A bar below content has its expand button on top, so the scroll view starts
                // under that strip.
                var top = onTop ? 0 : expandButtonHt;
                CustomLayout.SetLayoutBounds(scrl, new Rectangle(0, top, width, scrl.HeightRequest));
                CustomLayout.SetLayoutBounds(scrl.Content, new Rectangle(0, 0, width, scrl.Content.HeightRequest));
            }

            pageToolBar.WidthRequest = width;
            var newheight = expanded ? maximumHeight + expandButtonHt : ReducedHeight(false);
            if (pageToolBar.HeightRequest != newheight)
            {
                pageToolBar.HeightRequest = newheight;
            }
            layoutExpandedButton();
        }

        /// <summary>
        /// Centred horizontally: at the bottom edge when the bar is on top, at the top edge
        /// otherwise.
        /// </summary>
        private void layoutExpandedButton()
        {
            if (expandButton != null)
            {
                var eh = expandButtonHeight;
                var ptp = onTop ? pageToolBar.HeightRequest - eh : 0;
                CustomLayout.SetLayoutBounds(expandButton,
                    new Rectangle(pageToolBar.WidthRequest / 2 - expandButton.WidthRequest / 2, ptp, expandButton.WidthRequest, expandButton.HeightRequest));
            }
        }

        /// <summary>
        /// Places buttons in rows of maxItemsInLine, moving left or right by width plus spacing
        /// depending on RTL, and starts a new row after the last column. BackgroundIndex follows
        /// the row number modulo twice the row size. Icon size is 1 without icons, 10% of height
        /// for icon-only buttons, 40% with text.
        /// </summary>
        private void updateButtonSizes(bool isExpanded, double height, double width, double fontSize)
        {
            var mainLayout = (isExpanded ? (toolbarScroll?.Content as CustomLayout) :
                pageToolBar);

            var buttons = mainLayout?.Children?.Where(bb => isCommandButton(bb)).Cast<IconButton>()
                .ToList();

            int itemsCount = !isExpanded ? ((pageToolBar?.BindingContext as List<object>)?.Count ?? buttons.Count) : buttons.Count;


            if (buttons != null)
            {
                int index = 0;
                int line = 0;
                var startX = getButtonsStartX(width, itemsCount);


                // The extra top offset applies only to a collapsed, movable bar below content,
                // leaving room for the expand button above the first row.
                double padY = spacing + (!isExpanded && !onTop && canMove ? expandButtonHeight : 0);

                foreach (var button in buttons)
                {
                    if (button.HeightRequest != height)
                        button.HeightRequest = height;
                    if (button.WidthRequest != width)
                        button.WidthRequest = width;
                    var iconSz = (noIcons ? 1 : (int)(height * (string.IsNullOrEmpty(button.Text) ? 0.1 : 0.4)));
                    if (button.IconSize != height)
                        button.IconSize = iconSz;

                    if (button.FontSize != fontSize)
                        button.FontSize = fontSize;

                    button.BackgroundIndex = line % (maxItemsInLine * 2);
                    CustomLayout.SetLayoutBounds(button,
                        new Rectangle(startX, padY, width, height));

                    index++;
                    startX += Translate.RTL ? -width - spacing : width + spacing;
                    if (index >= maxItemsInLine)
                    {
                        index = 0; startX = getButtonsStartX(width, itemsCount); padY += height + spacing; line++;
                    }

                    if (!noIcons)
                        button.Padding = new Thickness(0, 5, 0, 0);
                }
            }
        }

        private bool isCommandButton(View v)
        {
            return v is PageToolbarButton;
        }

        /// <summary>
        /// Centres a row on screen when icons are shown and the row fits. Example: screen 420, 4
        /// buttons of 98.75, spacing 1 gives a row of 400, leftover 20, diff 10, start 11. RTL
        /// mirrors from the right edge. Otherwise rows start at spacing.
        /// </summary>
        private double getButtonsStartX(double width, int itemsNumber)
        {
            ISystemMethods sys = DependencyService.Get<ISystemMethods>();
            var maxItems = itemsNumber > maxItemsInLine ? maxItemsInLine : itemsNumber;
            if (!noIcons && sys.ScreenWidth >= (maxItems * (width + spacing)) + spacing)
            {
                var diff = (sys.ScreenWidth - ((maxItems * (width + spacing)) + spacing)) / 2; return Translate.RTL ? sys.ScreenWidth - diff - width - spacing : diff + spacing;
            }
            return Translate.RTL ? sys.ScreenWidth - width - spacing : spacing;
        }

        private void fillExpandedPagetoolbar(List<CommandLink> items)
        {
            var mainLayout = toolbarScroll?.Content as CustomLayout;
            fillToolbarItems(mainLayout, items);
        }

        /// <summary>
        /// True only when there are more commands than one row holds; false without a
        /// BaseViewModel.
        /// </summary>
        private bool canMove => (parentPage?.BindingContext as BaseViewModel) is BaseViewModel bb ? bb.PageToolbarCommands.Count > maxItemsInLine : false;

        /// <summary>
        /// Adds buttons up to the item count, trims extras, then binds buttons to items in order.
        /// Bold items get the selected text and tint colours.
        /// </summary>
        private void fillToolbarItems(CustomLayout mainLayout, List<CommandLink> items)
        {
            if (mainLayout == null || items == null)
                return;

            var children = mainLayout.Children.Where(c => isCommandButton(c));
            int buttonCount = children != null ? children.Count() : 0;
            int itemCount = items.Count;
            for (int i = buttonCount; i < itemCount; i++)
                mainLayout.Children.Add(new PageToolbarButton(this, mainLayout == pageToolBar, canMove) { SingleLineText = parentPage is RecordListView });

            removeExtraButtons(mainLayout, itemCount);

            children = mainLayout.Children.Where(c => isCommandButton(c));
            int index = 0;
            foreach (var child in children)
            {
                var itm = index < items.Count ? items[index] : null;
                if (child.BindingContext != itm)
                {
                    child.BindingContext = itm;
                }

                if (child is PageToolbarButton itb)
                {
                    bool bld = itm is CommandLink ibttm ? ibttm.IsBold : false;
                    itb.TextColor = bld ? selectedColor : Theme.IconButtonDefaultTextColor;
                    itb.TintColor = bld ? Theme.PopupPressedTintColorStr : Theme.IconButtonDefaultTintColor;
                }
                index++;

            }
        }

        /// <summary>
        /// Removes the first command button repeatedly until the count equals maxItems; bindings
        /// are reassigned afterwards, so which ones go doesn't matter. A count of 0 removes
        /// nothing, and the caller then binds the leftover buttons to null.
        /// </summary>
        private void removeExtraButtons(CustomLayout parentView, int maxItems)
        {
            if (parentView == null || maxItems <= 0)
                return;

            var children = parentView.Children?.Where(c => isCommandButton(c)).ToList();
            if (children.Count > maxItems)
            {
                int num = children.Count - maxItems;
                for (int i = 0; i < num; i++)
                {
                    var lst = parentView.Children?.FirstOrDefault(c => isCommandButton(c));
                    if (lst != null)
                        parentView.Children.Remove(lst);
                }
            }
        }

        internal bool IsPageToolbarView(View v)
        {
            return v == pageToolBar;
        }

        internal IconButton findExpandButton()
        {
            return expandButton;
        }

        /// <summary>
        /// Requires a PageViewModel specifically, while other checks accept any BaseViewModel.
        /// </summary>
        internal bool IsDesignMode
        {
            get
            {
                return (parentPage?.BindingContext as PageViewModel)?.DesignModeEnabled ?? false;
            }
        }

        /// <summary>
        /// After this the root is null: toolbarScroll returns null and LayoutView skips layout.
        /// </summary>
        public void Dispose()
        {

            if (expandButton != null)
            {
                expandButton.DisposeButton();
            }
            disposeExpandedToolBar();
            pageToolBar.BindingContext = null;
            pageToolBar = null;
        }

        /// <summary>
        /// Relies on the child order from createPageToolBar; every button in the inner layout is
        /// disposed before the children are cleared.
        /// </summary>
        private void disposeExpandedToolBar()
        {
            if (pageToolBar == null)
                return;

            var scr = pageToolBar.Children[0] as ScrollView;
            if (scr != null && scr.Content != null)
            {
                var cl = scr.Content as CustomLayout;
                foreach (var child in cl.Children)
                {
                    if (child is IconButton button)
                        button.DisposeButton();
                }

                cl.Children.Clear();
            }

            if (pageToolBar.Children[1] is IconButton) (pageToolBar.Children[1] as IconButton).DisposeButton();

            pageToolBar.Children.Clear();
        }



        /// <summary>
        /// Finds the first bold command. Without animation, it scrolls so that command's row is at
        /// the top when the button is past the first row, or the view is scrolled elsewhere. The
        /// scroll task is not awaited.
        /// </summary>
        internal void ScrollToSelected()
        {
            var scrl = toolbarScroll;
            if (scrl != null)
            {
                var scrl2 = scrl.Content as CustomLayout;
                if (scrl2 != null)
                {
                    var bt = scrl2.Children.FirstOrDefault(c =>
                    {
                        if (c is PageToolbarButton tb && tb.BindingContext is CommandLink clink)
                        {
                            return clink.IsBold;
                        }
                        return false;
                    });

                    if (bt != null)
                    {
                        var bnd = CustomLayout.GetLayoutBounds(bt);

                        if (bt.Y > spacing || (scrl.ScrollY > spacing && scrl.ScrollY != bt.Y))
                        {
                            scrl.ScrollToAsync(0, bnd.Y, false);
                        }

                    }
                }
            }
        }


        /// <summary>
        /// The flag is set before the layout check, so it stays set even when no scroll view is
        /// found. A collapsed bar with a visible expand button is expanded first, drag logic is
        /// created once, then the design panel is shown and scrolling enabled.
        /// </summary>
        internal void StartDesignMode()
        {
            designModeStarted = true;
            if (!(pageToolBar.Children.FirstOrDefault(ch => ch is Xamarin.Forms.ScrollView) is Xamarin.Forms.ScrollView scrl) ||
                !(scrl.Content is CustomLayout scrlLayout))
                return;



            if (expanded == false && expandButton != null && expandButton.IsVisible)
                LayoutExpanded();

            if (designLogic == null)
                designLogic = new DraggableClass(scrlLayout);

            designLogic.Layout();

            updateDesignCommandsScroll(true);
            enableScroll(true);
        }

        /// <summary>
        /// Reverses StartDesignMode: disposes drag logic, collapses the bar, removes the panel and
        /// disables scrolling.
        /// </summary>
        internal void EndDesignMode()
        {

            designModeStarted = false;
            if (designLogic != null)
                designLogic.Dispose();

            if (expanded)
                LayoutReduced();

            designLogic = null;
            updateDesignCommandsScroll(false);
            enableScroll(false);
        }

        private void enableScroll(bool value)
        {
            var scrl = toolbarScroll;
            if (scrl != null && scrl.IsEnabled != value)
            {
                scrl.IsEnabled = value;
            }
        }

        /// <summary>
        /// Counts as zero outside design mode, so placement math ignores the panel.
        /// </summary>
        private double designCommandsScrollHeight => IsDesignMode ? _designCommandsScrollHeight : 0;

        /// <summary>
        /// Only PageView parents get a panel. It goes directly below an expanded bar that is on
        /// top, or directly above a bar below content. It is clamped so it ends at the OK/Cancel
        /// bar, and is inset one unit on each side.
        /// </summary>
        private void updateDesignCommandsScroll(bool enable)
        {
            if (!(parentPage is PageView pv))
                return;
            var cl = parentPage.ChildView as CustomLayout;
            if (enable)
            {

                if (designCommandsScroll == null)
                {
                    designCommandsScroll = new DesignCommandsScroll(parentPage);
                }
                if (cl != null)
                {
                    recalculateCommandsScrollHeight();


                    var okCancelBar = cl.Children.FirstOrDefault(ch => ch is OkCancelBar);
                    var Yofokcancel = okCancelBar != null ? CustomLayout.GetLayoutBounds(okCancelBar).Y : 0;
                    double top = CustomLayout.GetLayoutBounds(pageToolBar).Y + (onTop ? maximumHeight + expandButtonHeight : -designCommandsScrollHeight);
                    if (Yofokcancel > 0 && (top + designCommandsScrollHeight) > Yofokcancel)
                        top = Yofokcancel - designCommandsScrollHeight;
                    CustomLayout.SetLayoutBounds(designCommandsScroll, new Rectangle(1, top, prevWidth - 2, designCommandsScrollHeight));
                    if (!cl.Children.Contains(designCommandsScroll))
                        cl.Children.Add(designCommandsScroll);
                    designCommandsScroll.UpdateCommandsScrollContent(prevWidth, 1, 1);
                }
            }
            else if (designCommandsScroll != null)
            {
                designCommandsScroll.RemoveFromParent(cl);
                designCommandsScroll.Dispose();
                designCommandsScroll = null;
            }

        }

        /// <summary>
        /// The space left below the bar, minus one bar height and 20, with a floor at the minimum.
        /// Example: prevHeight 800, bar Y 60, max 340, BarHeight 50 gives 330.
        /// </summary>
        private void recalculateCommandsScrollHeight()
        {
            if (designCommandsScroll == null)
                return;

            var ytop = CustomLayout.GetLayoutBounds(pageToolBar).Y;
            _designCommandsScrollHeight = prevHeight - ytop - maximumHeight - ToolbarView.BarHeight - 20;
            if (_designCommandsScrollHeight < commandsMinumumSize)
                _designCommandsScrollHeight = commandsMinumumSize;
        }

        /// <summary>
        /// Runs the expand animation without awaiting it and without toggling `expanded` first;
        /// LayoutExpanded sets the flag when the animation ends.
        /// </summary>
        internal void pageToolbarAnimateExpand()
        {
            animateExpand();
        }
    }
}
