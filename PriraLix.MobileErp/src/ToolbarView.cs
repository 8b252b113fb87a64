/*
 * Builds a platform-sized toolbar with a left button stack, a title label bound to the view
 * model's ToolbarTitle and a right button stack, and hosts the favorites and main-menu actions it
 * launches. Bar heights and the back, main-menu and dots commands are static and shared by every
 * toolbar instance; the static constructor sets the heights and creates the commands, and
 * SetBarHeightSize later rescales the heights from stored preferences. Whenever the binding
 * context changes, the button lists are rebuilt from the BaseViewModel's toolbar items. Each
 * layout pass first equalises the stack widths, then hides or unhides primary items so the right
 * stack fits beside the title, and only then positions the three children left to right.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PriraLix.MobileErp.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Windows.Input;

namespace PriraLix.MobileErp {
    public class ToolbarView : CustomLayout {

        /// <summary>
        /// Starts at -1, meaning the value has not been computed yet; the getter fills it on first
        /// use and reuses it afterwards.
        /// </summary>
        private static int _iosStatusBarHeight = -1;
        private static int iosStatusBarHeight {
            get {
                if (_iosStatusBarHeight < 0) {
                    // Gives 0 on iOS 11 or later and 20 otherwise, including non-iOS platforms,
                    // but StatusBarHeight only reads it on iOS.
                    _iosStatusBarHeight = Device.RuntimePlatform == Device.iOS && DependencyService.Get<ISystemMethods>().CheckOSVersion(11,0) ? 0 : 20;
                }
                return _iosStatusBarHeight;
            }
        }

        /// <summary>
        /// Base bar heights per platform and idiom, chosen by DefaultSize and then optionally
        /// scaled by bigSizeMult.
        /// </summary>
        private const int iosToolBarHeight = 44;
        private const int ipadToolBarHeight = 64;
        private const int androidToolBarHeight = 48;
        private const int androidToolBarHeightTablet = 64;
        private const int windowsToolbarHeight = 64;

        internal const string backIconName = "back";
        internal const string favoritesMenuIconName = "mainmenu";
        internal const string secMenuIconName = "dots";

        private ItemStack leftButtons;
        private ItemStack rightButtons;
        /// <summary>
        /// BarHeight scales the whole application's buttons and fonts, while barVisibleHeight sizes
        /// this toolbar alone, so the two differ when only the toolbar is enlarged.
        /// </summary>
        public static double BarHeight { get; private set; }
        internal static double barVisibleHeight { get; set; }

        internal const string applicationSizeValueName = "ApplicationSizeValueName";
        internal const string toolbarViewSizeValueName = "ToolbarViewSizeValueName";
        /// <summary>
        /// Scale applied to a big size, e.g. an Android phone bar of 48 becomes 48 * 1.3 = 62.4.
        /// </summary>
        private const double bigSizeMult = 1.3;
	    private ToolbarLabel toolbarTitle;

        /// <summary>
        /// initSize runs before createCommands and sets BarHeight to the unscaled default;
        /// barVisibleHeight is not set here and stays 0 until a SetBarHeightSize overload assigns
        /// it.
        /// </summary>
        static ToolbarView() {
            initSize();
            createCommands();
        }
        private static void initSize()
        {
            ISystemMethods sys = DependencyService.Get<ISystemMethods>();
            BarHeight = DefaultSize;
            FontRatio = sys.FontRatio;
        }
        /// <summary>
        /// Font size is derived from the application bar height, e.g. an Android phone gives 48 / 2
        /// = 24 times FontRatio, and an Android tablet gives 64 / 1.5 ≈ 42.7 times FontRatio.
        /// </summary>
        public static double FontSize => BarHeight / (Device.Idiom == TargetIdiom.Tablet ? 1.5 : 2) * FontRatio;
        public static double FontRatio { get; private set; }
        /// <summary>
        /// ButtonSize follows the application height, while toolbarViewButtonSize follows this
        /// toolbar's visible height; both are rounded up to whole units.
        /// </summary>
        public static double ButtonSize => Math.Ceiling(BarHeight * Theme.ToolbarButtonScale);
        internal static double toolbarViewButtonSize => Math.Ceiling(barVisibleHeight * Theme.ToolbarButtonScale);
        public static int ButtonIconSize => (int)(ButtonSize * Theme.ToolbarIconScale);
        internal static int toolbarviewButtonIconSize => (int)(toolbarViewButtonSize * Theme.ToolbarIconScale);

        public IEnumerable<ICommandMenuItem> ToolbarItems { get; set; }
        private bool backAvailable { get; set; }
        private bool favoriteAvailable { get; set; }
        private bool dotsAvailable { get; set; }

        /// <summary>
        /// Fire-and-forget: it returns at once, waits 50 ms on a worker thread, then copies the
        /// toolbar background onto every button of both stacks on the main thread, because views
        /// must be changed there.
        /// </summary>
        internal void UpdateIconsBackgrounds() {
            Task.Run(async () => {
                await Task.Delay(50);
                Device.BeginInvokeOnMainThread(() => {
                    if (leftButtons != null) {
                        foreach (View c in leftButtons.Children) {
                            c.BackgroundColor = BackgroundColor;
                        }
                    }
                    if (rightButtons != null) {
                        foreach (View b in rightButtons.Children) {
                            b.BackgroundColor = BackgroundColor;
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Both flags come from stored preferences and default to false when nothing has been
        /// saved.
        /// </summary>
        public static bool ApplicationSizeIsBig => Preference.GetState(applicationSizeValueName, false);
        public static bool ToolbarViewSizeIsBig => Preference.GetState(toolbarViewSizeValueName, false);

        /// <summary>
        /// This function should be called whenever application size should change change
        /// </summary>
        public static void SetBarHeightSize()
        {
            // Recomputes both heights from the saved flags, e.g. on an iPhone with bigApp true and
            // bigTv false BarHeight becomes 57.2 and barVisibleHeight stays 44.
            bool bigApp = ApplicationSizeIsBig;
            bool bigTv = ToolbarViewSizeIsBig;
            double defsize = DefaultSize;
            BarHeight = defsize * (bigApp ? bigSizeMult : 1);
            barVisibleHeight = defsize * (bigTv ? bigSizeMult : 1);
        }
        public static void SetBarHeightSize(bool onlyToolbarView, bool big)
        {
            // On a platform DefaultSize does not recognise, h is 0, so nothing changes and no
            // preference is written.
            double h = DefaultSize * (big ? bigSizeMult : 1);
            if (h > 0)
            {
                // Only the toolbar height changes here; the application flag and BarHeight keep
                // their previous values.
                if (onlyToolbarView)
                {
                    barVisibleHeight = h;
                }
                else
                {
                    barVisibleHeight = BarHeight = h;
                    Preference.UpdateState(applicationSizeValueName, big);
                }
                // The toolbar flag is stored on both paths, and fonts are reset afterwards so text
                // picks up the new heights.
                Preference.UpdateState(toolbarViewSizeValueName, big);
                Theme.resetFonts();
            }
        }
        /// <summary>
        /// The toolbar spans the full screen width at the current visible height; barVisibleHeight
        /// must already be set, or the requested height is 0.
        /// </summary>
        public ToolbarView() {
            ISystemMethods sys = DependencyService.Get<ISystemMethods>();
            WidthRequest = sys.ScreenWidth;
            HeightRequest = barVisibleHeight;
            BackgroundColor = Theme.ToolbarBackgroundColor;
            VerticalOptions = LayoutOptions.Fill;

            leftButtons = createToolbarStack(true);
            rightButtons = createToolbarStack(false);
            toolbarTitle = new ToolbarLabel() {
                TextColor = Theme.ToolbarTitleColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = barVisibleHeight,
                FontSize = FontSize,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // The title text comes from the binding context, so it updates with the bound view
            // model.
            toolbarTitle.SetBinding(Label.TextProperty, "ToolbarTitle");

            Children.Add(leftButtons);
            Children.Add(toolbarTitle);
            Children.Add(rightButtons);

            // A tap anywhere on the toolbar may open the change log, depending on the current
            // record status.
            GestureRecognizers.Add(CreateErrorTouchGesture(this));

        }

        /// <summary>
        /// Reentrancy guard for LayoutChildren: resizing views and rebinding the stacks during a
        /// pass can request another layout, and nested calls return at once.
        /// </summary>
        private  bool layoutInProgress { get; set; }

        /// <summary>
        /// The right stack is right-to-left so its first item sits at the outer edge; each bound
        /// item gets a ToolbarIconButton from the template.
        /// </summary>
        private  ItemStack createToolbarStack(bool left) {
            ItemStack stack = new ItemStack {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = left ? LayoutOptions.StartAndExpand : LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = toolbarViewButtonSize,
                Spacing = 0,
                IsRTL = !left,
                ItemTemplate = new DataTemplate(() => new ToolbarIconButton(true))
            };
            return stack;
        }
        /// <summary>
        /// Order matters: widths are set first, then overflow hiding may rebind the right stack,
        /// and only then are bounds computed from the final WidthRequest values.
        /// </summary>
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            if (layoutInProgress || disposing)
            {
                return;
            }
            layoutInProgress = true;
            setViewsWidth();
            hideIconsIfTooMuch();
            double left = 0;
            
            // The vertical offset centres the left stack, e.g. a height of 56 and button height of
            // 48 gives top = 4; the right stack reuses it.
            double top = (height - (leftButtons?.HeightRequest ?? 0)) / 2;

            if (leftButtons != null)
            {
                SetLayoutBounds(leftButtons, new Rectangle(left, top, leftButtons.WidthRequest, leftButtons.HeightRequest));
                left += leftButtons.WidthRequest;
            }
            if (toolbarTitle != null)
            {
				// On a CatalogListView page the title starts at x = 0 over the left stack area,
				// and setViewsWidth subtracts only one stack width, so the right stack ends at the
				// screen edge.
				if (reduceTitle) {
                    left = 0;
                }
                SetLayoutBounds(toolbarTitle, new Rectangle(left, (height - toolbarTitle.HeightRequest) / 2, toolbarTitle.WidthRequest, toolbarTitle.HeightRequest));
                left += toolbarTitle.WidthRequest;
            }
            if (rightButtons != null) {
                // Falls back to centring the right stack by its own height when the offset
                // computed for the left stack is not positive.
                top = top > 0 ? top : (height - rightButtons.HeightRequest) / 2;

                SetLayoutBounds(rightButtons, new Rectangle(left, top, rightButtons.WidthRequest, rightButtons.HeightRequest));
            }
            layoutInProgress = false;
            base.LayoutChildren(x, y, width, height);
        }
        /// <summary>
        /// Free width is the screen width minus the left stack and the title; if the right stack is
        /// wider, enough primary items are marked hidden, otherwise as many hidden items as fit are
        /// shown again.
        /// </summary>
        private void hideIconsIfTooMuch() {
            if (rightButtons == null || rightButtons.Children == null || !rightButtons.Children.Any() || BindingContext == null) {
                return;
            }
            bool res = false;
            ISystemMethods sys = DependencyService.Get<ISystemMethods>();
            double leftWidth = getStackWidth(leftButtons);
            double rightWidth = getStackWidth(rightButtons);
            // The title counts only when the view model shows a title and its text is non-empty;
            // this assumes the binding context is a BaseViewModel.
            double titleWidth = (BindingContext as BaseViewModel).HasTitleOnToolbar && toolbarTitle != null && !string.IsNullOrEmpty(toolbarTitle.Text) ? toolbarTitle.WidthRequest : 0;
            double toolbarFreeWidth = sys.ScreenWidth - leftWidth - titleWidth;

            // The 0.001 tolerance keeps floating-point rounding from hiding an item when the
            // widths are effectively equal.
            if (toolbarFreeWidth < rightWidth && (rightWidth - toolbarFreeWidth > 0.001)) {
                // E.g. five right buttons of 48 take 240 against 200 free, so ceil(40 / 48) = 1;
                // if the dots button is not yet in the stack, one more is hidden because hiding an
                // item makes the dots button appear.
                int numberToHide = (int)Math.Ceiling((rightWidth - toolbarFreeWidth) / toolbarViewButtonSize);
                var bc = (rightButtons as BindableObject)?.BindingContext as List<object>;
                if (bc != null) {
                    bool hasDots = bc.Any(c => c is Command command && secMenuIconName.Equals(command.MenuItemIcon));
                    if (!hasDots) {
                        numberToHide++;
                    }
                }
                if (numberToHide > 0) {
                    // Candidates are visible primary items ordered by descending LinkOrder, with
                    // non-link items ranked at 10, so the highest orders are hidden first.
                    foreach (ICommandMenuItem item in ToolbarItems?.Where(i => i.IsPrimary == true && !i.HidePrimary).OrderByDescending(i => i is CommandLink ? (int)((CommandLink)i).LinkOrder : 10)?.Take(numberToHide)) {
                        item.HidePrimary = true;
                    }
                    res = true;
                }
            }
            else {
                // Truncates to whole buttons, e.g. 200 free and 96 used gives (104 / 48) = 2 items
                // unhidden; at 0 nothing is shown, but the stacks are still rebuilt.
                int numberToShow = (int)((toolbarFreeWidth - rightWidth) / toolbarViewButtonSize);
                foreach (ICommandMenuItem item in ToolbarItems?.Where(i => i.HidePrimary == true)?.Take(numberToShow)) {
                    item.HidePrimary = false;
                }
                res = true;
            }
            // Rebuilding from the updated HidePrimary flags changes the right stack, which the
            // following layout pass measures again.
            if (res) {
                changeBindingContext();
            }
        }
        /// <summary>
        /// Width is estimated as the item count times the toolbar button size, not measured from
        /// the rendered views.
        /// </summary>
        private double getStackWidth(ItemStack st) => (st != null && st.Children != null && st.Children.Any()) ? st.Children.Count * toolbarViewButtonSize : 0;

        /// <summary>
        /// Priority is the design-mode configuration menu, then the dots menu, then the main menu;
        /// nothing happens when none apply.
        /// </summary>
        public void ShowMenu() {
            BaseViewModel bvm = BindingContext as BaseViewModel;
            if (bvm != null && bvm.DesignModeEnabled) {
                bvm.DesignShowMenuOfType(CommandLinkType.Configuration);
            }
            else if (dotsAvailable) {
                dotsCmd.MenuItemCommand.Execute(dotsCmd.MenuItemCommandParameter);
            }
            else if (favoriteAvailable) {
                mainMenuCmd.MenuItemCommand.Execute(mainMenuCmd.MenuItemCommandParameter);
            }
        }
        /// <summary>
        /// Platforms other than iOS, Android and UWP get 0, which makes SetBarHeightSize(bool,
        /// bool) a no-op.
        /// </summary>
        internal static double DefaultSize => Device.RuntimePlatform == Device.iOS ? Device.Idiom == TargetIdiom.Tablet ? ipadToolBarHeight : iosToolBarHeight : Device.RuntimePlatform == Device.Android ? Device.Idiom == TargetIdiom.Tablet ? androidToolBarHeightTablet : androidToolBarHeight : Device.RuntimePlatform == Device.UWP ? windowsToolbarHeight : 0;
        /// <summary>
        /// Creates the static commands shared by all instances; the main menu builds a fresh item
        /// list on each run, and the dots command tries the design-mode shortcut before opening its
        /// popup.
        /// </summary>
        private static void createCommands() {
            backCmd = new Command() {
                MenuItemCommand = new Xamarin.Forms.Command(async () => {
                    await App.INSTANCE.NavigateBack();
                }),
                MenuItemIcon = backIconName,
                MenuItemCommandParameter = null,
            };

            mainMenuCmd = new Command() {
                MenuItemCommand = new Xamarin.Forms.Command(async () => await new PopupMenuModel(createMenu(), null, null, PopupPosition.TopLeft, false).Present()),
                MenuItemIcon = favoritesMenuIconName,
                MenuItemCommandParameter = null
            };

            dotsCmd = new Command() {
                MenuItemCommand = new Xamarin.Forms.Command(async () => {
                    if (!await executeDotsDesignCmd())
                    {
                        // The popup lists the current secondary items and passes the current view
                        // model's reference record, or null when no view model is active.
                        await new PopupMenuModel(secondaryItems(), null, App.INSTANCE.CurrentViewModel == null? null: App.INSTANCE.CurrentViewModel.ToolbarReferenceRecord, PopupPosition.TopRight, true).Present();
                    }
                }),
                MenuItemIcon = secMenuIconName,
                MenuItemCommandParameter = null
            };
        }

        /// <summary>
        /// In design mode it runs the first secondary item directly when that item is a
        /// CommandLink, and returns true only if it ran; a null or empty item list, or a first item
        /// of another type, returns false so the caller shows the popup.
        /// </summary>
        private static async Task<bool> executeDotsDesignCmd()
        {
            BaseViewModel bv = App.INSTANCE.CurrentViewModel;
            if (bv == null || !bv.DesignModeEnabled)
            {
                return false;
            }
            var items = secondaryItems();
            if (items != null && items.Count() == 0)
            {
                return false;
            }
            CommandLink cl = (items?.First()) as CommandLink;
            if (cl == null)
            {
                return false;
            }
            // A page view model needs a loaded page record to pass; a record list runs the link
            // with null.
            if (bv is PageViewModel pv)
            {
                if (pv?.myPage?.Rec != null)
                {
                    await cl.Execute(pv.myPage.Rec);
                    return true;
                }
            }
            if (bv is RecordListViewModel rlv)
            {
                await cl.Execute(null);
                return true;
            }
            return false;
        }
        protected override void OnBindingContextChanged() {
            base.OnBindingContextChanged();
            changeBindingContext();
        }
        private bool disposing { get; set; }
        /// <summary>
        /// The disposing flag makes layout and binding-context rebuilds return early while the
        /// stacks are torn down; afterwards both stack fields are null.
        /// </summary>
        internal void DisposeResources() {
            disposing = true;
            clearButtons();
            disposing = false;
        }
        /// <summary>
        /// The left list is back then main menu; the right list is dots first, then the sync item,
        /// then the other visible primary items in their original order; each stack is reassigned
        /// only when its contents differ.
        /// </summary>
        internal void changeBindingContext() {
            BaseViewModel bm = BindingContext as BaseViewModel;
            if (bm == null || disposing) {
                return;
            }
            ToolbarItems = bm.ToolbarItems ?? new List<ICommandMenuItem>();
            backAvailable = bm.HasBackButton && App.INSTANCE.IsBackAvailable();
            favoriteAvailable = bm.HasFavoriteMenu;
            // The dots button appears when any item is secondary or hidden, or when design mode is
            // on.
            dotsAvailable = ToolbarItems.Any(i => !i.IsPrimary || i.HidePrimary) || bm.DesignModeEnabled;
            List<object> leftBt = new List<object>();
            if (backAvailable) {
                leftBt.Add(backCmd);
            }
            if (favoriteAvailable) {
                leftBt.Add(mainMenuCmd);
            }
            if (leftButtons != null && !leftButtons.StackEquals(leftBt)) {
                leftButtons.BindingContext = leftBt;
            }
            List<object> rightBt = new List<object>();
            if (dotsAvailable) {
                rightBt.Add(dotsCmd);
            }
            var sync = ToolbarItems.FirstOrDefault(ii => ii.IsPrimary && !ii.HidePrimary && (ii.MenuItemIcon?.Equals(BaseViewModel.SyncCommandIconName)??false));
            if (sync != null) {
                rightBt.Add(sync);
            }
            // Comparing with != true keeps items whose icon is null, since a null comparison
            // result is not true, while excluding the sync item already added.
            foreach (ICommandMenuItem item in ToolbarItems.Where(ii => ii.IsPrimary && !ii.HidePrimary && (ii.MenuItemIcon?.Equals(BaseViewModel.SyncCommandIconName)) != true)) {
                rightBt.Add(item);
            }
            if (!rightButtons.StackEquals(rightBt)) {
                rightButtons.BindingContext = rightBt;
            }
            setViewsWidth();
        }
        /// <summary>
        /// Walks up to the nearest ContentPage ancestor; true only when that page is a
        /// CatalogListView.
        /// </summary>
        private bool reduceTitle {
            get {
                Element parent = Parent;
                while (parent != null && !(parent is ContentPage)) {
                    parent = parent.Parent;
                }
                return parent is CatalogListView;
            }
        }
        /// <summary>
        /// Returns the floating button size only on a RecordListView whose filter is visible;
        /// otherwise 0.
        /// </summary>
        private double filterSize {
            get {
                Element parent = Parent;
                while (parent != null && !(parent is ContentPage))
                {
                    parent = parent.Parent;
                }
                if (parent is RecordListView crl)
                {
                    var vm = crl.BindingContext as RecordListViewModel;
                    if (vm != null && vm.IsFilterVisible) {
                        return RecordListView.FloatingButtonSize;
                    }
                }
                return 0;
            }
        }
        /// <summary>
        /// Both stacks get the same width so the title stays centred, e.g. one left and three right
        /// buttons of 48 give 144 each, leaving a title of 360 - 288 = 72 on a 360-wide screen, or
        /// 216 when reduceTitle subtracts only one stack.
        /// </summary>
        private void setViewsWidth() {
            if (leftButtons == null || leftButtons.BindingContext == null || rightButtons == null || rightButtons.BindingContext == null || toolbarTitle == null) {
                return;
            }
            bool reduceTitle = this.reduceTitle;
            double bw = Math.Max(leftButtons.ItemsCount, rightButtons.ItemsCount) * toolbarViewButtonSize;
            if (rightButtons.WidthRequest != bw) {
                rightButtons.WidthRequest = bw;
            }
            if (leftButtons.WidthRequest != bw) {
                leftButtons.WidthRequest = bw;
            }
            
            toolbarTitle.WidthRequest = DependencyService.Get<ISystemMethods>().ScreenWidth - leftButtons.WidthRequest * (reduceTitle ? 1 : 2);
        }
        /// <summary>
        /// With a reduced title, only the right stack and any visible filter button are subtracted;
        /// otherwise the wider stack is subtracted twice to keep the title centred.
        /// </summary>
        public double SpaceForTitle {
            get {
                if (reduceTitle)
                {
                    return DependencyService.Get<ISystemMethods>().ScreenWidth - rightButtons.WidthRequest - filterSize;
                }
                return DependencyService.Get<ISystemMethods>().ScreenWidth - Math.Max(leftButtons.WidthRequest, rightButtons.WidthRequest) * 2;
            }
        }
        /// <summary>
        /// Disposes each stack's items and detaches its binding context and template before
        /// dropping the references.
        /// </summary>
        private void clearButtons() {
            if (rightButtons != null) {
                rightButtons.DisposeItemStack();
                rightButtons.BindingContext = null;
                rightButtons.ItemTemplate = null;
            }
            if (leftButtons != null) {
                leftButtons.DisposeItemStack();
                leftButtons.BindingContext = null;
                leftButtons.ItemTemplate = null;
            }
            rightButtons = null;
            leftButtons = null;
        }
        // ReSharper disable PossibleMultipleEnumeration
        public List<IconButton> Buttons => leftButtons == null || rightButtons == null || leftButtons.Children == null || rightButtons.Children == null? null: leftButtons.Children.Union(rightButtons.Children).Where(v => v is IconButton).Cast<IconButton>().ToList();

        /// <summary>
        /// Home with a separator appears only with a valid active connection, then saved favorites,
        /// the add-favorite entry when allowed, settings, and exit on every platform except iOS.
        /// </summary>
        private static List<CommandLink> createMenu() {
            var res = new List<CommandLink>();
            var ctx = App.INSTANCE.CurrentPage.BindingContext;
            if (Connection.IsActiveAndValid)
            {
                res.Add(createHomeCommand());
                res[0].AddSeparatorAfter = true;
            }
                addFavoritesToList(res);
                if (CanBeFavorite)
                {
                    res.Add(createAddFavoriteCommand());
                }
            res.Add(createSettingsCommand());
            if (Device.RuntimePlatform != Device.iOS)
            {
                res.Add(createExitCommand());
            }
            return res;
        }
        /// <summary>
        /// Secondary items are non-primary or hidden primary ones; the result is null when there is
        /// no current view model or it has no toolbar items.
        /// </summary>
        private static IEnumerable<ICommandMenuItem> secondaryItems() => App.INSTANCE.CurrentViewModel?.ToolbarItems?.Where(ti => !ti.IsPrimary || ti.HidePrimary);
        private static CommandLink createAddFavoriteCommand() => new CommandLink()
        {
            Title = Translate.getTranslation("app_favorite"),
            Icon = "favorites",
            Name = "Favorites",
            CmdType = CommandType.AddFavourite,
            MenuItemCommand = new Xamarin.Forms.Command(async () =>await AddToFavorites())
        };
        private static CommandLink createSettingsCommand() => new CommandLink()
        {
            Title = Translate.getTranslation("app_settings"),
            Icon = "settings",
            Name = "Settings",
            CmdType = CommandType.AddFavourite,
            MenuItemCommand = new Xamarin.Forms.Command(async () => await new Settings().Present())
        };
        private static CommandLink createExitCommand() => new CommandLink()
        {
            Title = Translate.getTranslation("exit_label"),
            Icon = "exit",
            MenuItemCommand = new Xamarin.Forms.Command(async () => await CloseApp()),
            MenuItemCommandParameter = null
        };
        private static CommandLink createHomeCommand() => new CommandLink()
        {
            Title = Connection.ActiveConnection.Name,
            Icon = "home",
            Name = "Home",
            CmdType = CommandType.AddFavourite,
            MenuItemCommand = new Xamarin.Forms.Command(async () => await GoHome()),
            IsExpandable = true
        };
        private static async Task CloseApp() {
            await App.INSTANCE.ConfirmExitAndCloseApp();
        }
        /// <summary>
        /// ResetNavigation is set before anything else; a Menu-type start command also sets
        /// leaveConnectionsViewAfterReset, and without a valid connection the app goes to the
        /// connections view.
        /// </summary>
        public static async Task GoHome() {
            App.INSTANCE.ResetNavigation = true;
            if (Connection.IsActiveAndValid) {
                Command startCmd = Command.GetStartCommand(true);
                if (startCmd != null) {
                    if (startCmd.CmdType == CommandType.Menu) {
                        App.INSTANCE.leaveConnectionsViewAfterReset = true;
                    }
                    await startCmd.Execute(null);
                }
            }
            else {
                await App.INSTANCE.NavigateToType(new ConnectionsViewModel().GetType(), null);
            }
        }

        /// <summary>
        /// Non-zero only on iOS while the status bar is visible.
        /// </summary>
        public static double StatusBarHeight => Device.RuntimePlatform == Device.iOS && DependencyService.Get<ISystemMethods>().StatusBarVisible ? iosStatusBarHeight : 0;

        private static Command backCmd;
        private static Command mainMenuCmd;
        private static Command dotsCmd;

        #region Favorites
        /// <summary>
        /// Only a top-level record list, meaning one with no parent record, or a tiles menu can be
        /// saved as a favorite.
        /// </summary>
        public static bool CanBeFavorite => (App.INSTANCE.CurrentViewModel is RecordListViewModel && (App.INSTANCE.CurrentViewModel as RecordListViewModel).RecList?.ParentRecord == null) || App.INSTANCE.CurrentViewModel is TilesMenuViewModel;
        /// <summary>
        /// The change log command runs without confirmation, and only when the current record
        /// status is neither Normal nor New.
        /// </summary>
        public static TapGestureRecognizer CreateErrorTouchGesture(View view) => new TapGestureRecognizer { Command = new Xamarin.Forms.Command(async () => {
            var currvm = App.INSTANCE.CurrentViewModel;
            if (currvm != null && currvm.RecordStatus != Status.Normal && currvm.RecordStatus != Status.New) {
                await (new Command("ChangeLog", confirm: false)).Execute();
            }
        })};
        /// <summary>
        /// An empty command name shows an error and sends a crash report; a null name, such as from
        /// a closed dialog, returns silently; a duplicate for the same connection and command shows
        /// an error instead of saving.
        /// </summary>
        public static async Task AddToFavorites(string name = null, string commandName = null) {
            string title = name ?? (App.INSTANCE.CurrentPage.Title != null ? App.INSTANCE.CurrentPage.Title : App.INSTANCE.CurrentViewModel.Title);
            name =await getFavoriteName(name);
            if (commandName == null) {
                commandName = getCurrentPageCommandName();
            }
            if (string.IsNullOrEmpty(commandName) || string.IsNullOrEmpty(name)) {
                if (string.IsNullOrEmpty(commandName)) {
                    await App.INSTANCE.ShowErrorAndWait(Translate.getTranslation("empty_favorite_command"));
                    await Logger.SendCrashReport();
                }
                return;
            }
            var favs = App.Favorites;
            bool favExist = false;
            if (favs != null && favs.Count() > 0 && favs.FirstOrDefault(f => f.ConnectionName.Equals(Connection.ActiveConnection.Name) && f.CommandName.Equals(commandName)) != null) {
                favExist = true;
                await App.INSTANCE.ShowErrorAndWait(string.Format(Translate.getTranslation("favorite_exists"), title));
            }
            if (!favExist) {
                // The cached favorites are cleared before the new entry is written to the
                // database.
                App.Favorites = null;
                await Database.AddFavorites(Connection.ActiveConnection.Name, commandName, name);
            }
        }
        /// <summary>
        /// Defaults the prompt to the page title or the view model title, re-prompts while the
        /// entry is empty, and returns null if the dialog yields nothing.
        /// </summary>
        private static async Task<string> getFavoriteName(string name) {
            if (name == null) {
                name = App.INSTANCE.CurrentPage.Title != null ? App.INSTANCE.CurrentPage.Title : App.INSTANCE.CurrentViewModel.Title;
            }
            string res = (await new PopupEntryDialogModel(Translate.getTranslation("app_favorite"), name).Present())?.ToString();
            while (res != null && res.Length == 0) {
                await App.INSTANCE.ShowErrorAndWait(Translate.getTranslation("empty_favorite_name"));
                res = (await new PopupEntryDialogModel(Translate.getTranslation("app_favorite"), name).Present())?.ToString();
            }
            return res;
        }
        /// <summary>
        /// Other view models give an empty string; a tiles menu returns its ParentCommandName as
        /// is, which may be null.
        /// </summary>
        private static string getCurrentPageCommandName() {
            string cmdName = string.Empty;
            if (App.INSTANCE.CurrentViewModel is RecordListViewModel) {
                var vm = App.INSTANCE.CurrentViewModel as RecordListViewModel;
                cmdName = vm.RecList != null && vm.RecList.ParentCommandName != null ? vm.RecList.ParentCommandName : string.Empty;
            }
            else if (App.INSTANCE.CurrentViewModel is TilesMenuViewModel) {
                cmdName = (App.INSTANCE.CurrentViewModel as TilesMenuViewModel).ParentCommandName;
            }
            return cmdName;
        }
        /// <summary>
        /// Each saved favorite is cast to CommandLink so it can join the menu list; nothing is
        /// added when no favorites are cached.
        /// </summary>
        private static void addFavoritesToList(List<CommandLink> list) {
            if (App.Favorites == null) {
                return;
            }
            foreach (FavoriteCommand command in App.Favorites) {
                list.Add((CommandLink)command);
            }
        }
        #endregion

        /// <summary>
        /// Negative sizes are ignored and the current font size is kept.
        /// </summary>
        internal void SetTitleSize(double titleSize)
        {
            if (titleSize >= 0)
            {
                toolbarTitle.FontSize = titleSize;
            }
        }
    }
}
