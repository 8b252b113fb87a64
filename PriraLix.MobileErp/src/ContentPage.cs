/*
 * Base page for the app's screens. It wraps the declared child view in a CustomLayout that also
 * holds a ToolbarView, and places the toolbar below the status bar with the child filling the
 * remaining height. It manages a floating action button that either runs the view model's single
 * command or toggles a stacked fan of command buttons above itself. It handles the hardware back
 * key: it waits out scrolling, closes popups, cancels design mode, and goes home or asks to exit
 * on the last page. In design mode it shows a plus button and a drag menu next to a tapped view.
 * Screen size and the scrolling flag are static and shared by all pages. Layout passes are skipped
 * while the cached size and toolbar state are unchanged.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.StyleSheets;
using Xamarin.Forms.Xaml;
using PriraLix.MobileErp.Models;

namespace PriraLix.MobileErp {
    /// <summary>
    /// XAML content is routed to ChildView, so the declared view is added inside the root
    /// CustomLayout next to the toolbar instead of replacing Content.
    /// </summary>
    [ContentProperty("ChildView")]
    public class ContentPage : Xamarin.Forms.ContentPage {
        /// <summary>
        /// Root layout, assigned to Content in the constructor; the toolbar, child view, floating
        /// buttons, drag menu and design button all live in it.
        /// </summary>
        private CustomLayout _content;
        private View _childView;
        /// <summary>
        /// Shared by every page; while it is true a back press is deferred to
        /// handleIsScrollingAsync instead of navigating at once.
        /// </summary>
        public static bool IsScrolling = false;
        /// <summary>
        /// Guards scrollHandlingPending so that repeated back presses during a scroll queue at most
        /// one deferred handler.
        /// </summary>
        private object lockObject = new object();
        private bool scrollHandlingPending = false;
        /// <summary>
        /// One command shared by all pages; it asks the app to confirm and then close.
        /// </summary>
        private static readonly Xamarin.Forms.Command closeAppCommand = new Xamarin.Forms.Command(async () => { await App.INSTANCE.ConfirmExitAndCloseApp(); });
        /// <summary>
        /// Defaults to true; every change runs HasToolbarChanged, which inserts or removes the
        /// toolbar view in the root layout.
        /// </summary>
        public static BindableProperty HasToolbarProperty =
           BindableProperty.Create(nameof(HasToolbar), typeof(bool), typeof(ContentPage), true, BindingMode.OneWay, null, HasToolbarChanged);
        private static BoolNotConverter boolNotConverter = new BoolNotConverter();
        /// <summary>
        /// Spacing factor for floating buttons; for example a 56-unit button gets a slot of 56 ×
        /// 1.5 = 84 measured from the right or bottom edge.
        /// </summary>
        internal const double floatButtonMult = 1.5;
        /// <summary>
        /// True while the fan of extra command buttons is shown; showFloatingCommands toggles it,
        /// and HideFloatingCommands clears it.
        /// </summary>
        private bool floatingsDisplayed = false;
        /// <summary>
        /// prevWidth, prevHeight and prevHasToolbar cache the last laid-out state, so
        /// LayoutChildren can return early; ResetPageSize zeroes the size to force a pass.
        /// </summary>
        private double prevWidth = 0d;
        private double prevHeight = 0d;
        private bool prevHasToolbar;
        protected bool listWasReset = false;
        private IValueConverter statusToColor;
        /// <summary>
        /// Icon the floating button had before design mode swapped it for "expand";
        /// layoutFloatingButton puts it back when the two differ.
        /// </summary>
        private String previousFloatIcon;
        protected FloatingButton _designPlusButton;
        protected const String designButtonIconRemove = "delete";
        protected const String designButtonIconAdd = "eye";
        protected const String designButtonIconPlus = "plus";
        private TapGestureRecognizer floatingDoubleTapGesture;
        private DragMenuLayout dragMenu;
        protected virtual Color DesignDeleteHightLightButtonColor { get; set; } = Color.Red;
        protected virtual Color DesignAddHightLightButtonColor { get; set; } = Color.ForestGreen;

        protected DropGestureRecognizer designDeleteCommandDropGesture;
        protected DropGestureRecognizer designAddCommandDropGesture;

        private PageToolbar pageToolbar;

        public PopupView PopupViewContainer { get; set; }

        private PopupPosition popupPosition { get; set; }

        public static double ScreenWidth { get; set; }
        public static double ScreenHeight { get; set; }
        private static bool isLandscape { get; set; }

        protected FloatingButton floatButton { get; set; }
        protected FloatingButton attachSharedFile { get; set; }

        /// <summary>
        /// True when the context is not a BaseViewModel or its PageIcons is null or empty, because
        /// a null result from Any becomes false before the negation.
        /// </summary>
        protected bool noPageIcons {
            get { return !((BindingContext as BaseViewModel)?.PageIcons?.Any()).GetValueOrDefault(); }
        }

        /// <summary>
        /// Set by XAML after the constructor has created _content, so the add in the setter always
        /// has a layout to go into.
        /// </summary>
        public View ChildView {
            get {
                return _childView;
            }
            set {
                _childView = value;
                // A null value only clears the field; the view added earlier stays in the layout.
                if (_childView != null) {
                    _content.Children.Add(_childView);
                }
            }
        }

        /// <summary>
        /// Clears IsScrolling after the given delay (500 ms by default) on a pool thread; callers
        /// do not wait for it.
        /// </summary>
        public static void DisableScrollingDelayed(int num = 500) {
            Task.Run(async () => {
                await Task.Delay(num);
                IsScrolling = false;
            });
        }

        protected virtual bool BackButtonSpecialAction() {
            return false;
        }

        /// <summary>
        /// Returning true tells the platform the press was handled. The checks run in priority
        /// order, and the first one that applies ends the method.
        /// </summary>
        protected override bool OnBackButtonPressed() {
            if (IsScrolling) {
                tryToHandleScrolling();
                return true;
            }
            // The platform keyboard focus is cleared first, so that whichever branch runs, no
            // input stays focused.
            DependencyService.Get<ISystemMethods>().Unfocus();
            // The || short-circuits: a visible popup menu counts as handled on its own, then
            // RemovePopup is tried, then the subclass hook.
            if (DependencyService.Get<IPopupMenu>().Visible || App.INSTANCE.RemovePopup() || BackButtonSpecialAction())
                return true;
            BaseViewModel b = BindingContext as BaseViewModel;
            if (b != null && b.DesignModeEnabled) {
                b.DesignCancelCommand.Execute(null);
                return true;
            }
            // On the last open page, base navigation would leave nothing to show, so the method
            // goes home when the model has a back button and otherwise asks to exit; either way it
            // returns true.
            if (App.INSTANCE.OpenPagesCount == 1) {
                BaseViewModel model = BindingContext as BaseViewModel;
                if (model != null && model.HasBackButton) {
                    Logger.AddMessageToLog("Trying to navigate back with stack count: " + App.INSTANCE.OpenPagesCount.ToString(), true, true);
                    ToolbarView.GoHome();
                } else
                    closeAppCommand.Execute(null);
                return true;
            } else
                return base.OnBackButtonPressed();
        }

        /// <summary>
        /// TryEnter does not block, so a press that arrives while another thread holds the lock is
        /// dropped rather than queued.
        /// </summary>
        private void tryToHandleScrolling() {
            if (Monitor.TryEnter(lockObject)) {
                try {
                    if (!scrollHandlingPending) {
                        scrollHandlingPending = true;
                        Task.Run(async () => { await handleIsScrollingAsync(); });
                    }
                }
                finally {
                    Monitor.Exit(lockObject);
                }
            }
        }

        /// <summary>
        /// Polls the scrolling flag up to 4 times, 150 ms apart (600 ms at most), then acts whether
        /// or not scrolling ended. It asks to exit on the last page and otherwise navigates back,
        /// on the UI thread.
        /// </summary>
        private async Task handleIsScrollingAsync() {
            try {
                for (int i = 0; i < 4; ++i) {
                    await Task.Delay(150);
                    if (!IsScrolling)
                        break;
                }
                if (App.INSTANCE.OpenPagesCount == 1) {
                    Device.BeginInvokeOnMainThread(() => closeAppCommand.Execute(null));
                }
                else
                    Device.BeginInvokeOnMainThread(async () => {
                        await App.INSTANCE.NavigateBack();
                    });
            }
            catch(Exception e) {
                Logger.AddErrorToLog(e);
            }
            finally {
                // Both flags are cleared even after an exception, so the next back press is
                // handled normally.
                IsScrolling = false;
                scrollHandlingPending = false;
            }
        }

        public bool HasToolbar {
            get { return (bool)GetValue(HasToolbarProperty); }
            set { SetValue(HasToolbarProperty, value); }
        }

        /// <summary>
        /// A value that is not a bool is logged and treated as false, which hides the toolbar.
        /// </summary>
        private static void HasToolbarChanged(BindableObject obj, object oldValue, object newValue) {
            ContentPage page = obj as ContentPage;
            if (!(newValue is bool))
                Logger.AddMessageToLog("ContentPage HasToolbarChanged received not bool value");
            bool showToolBar = newValue is bool ? (bool)newValue : false;
            // The toolbar goes in at index 0, so it stays the first child, and it shares the
            // page's binding context.
            if (showToolBar == true && !(page.Content as CustomLayout).Children.Contains(page.toolbarView)) {
                page.toolbarView.BindingContext = page.BindingContext;
                // On Android, the static DoNotUpdateLayout is forced to false for the insert and
                // then restored to its saved value.
                bool save = CustomLayout.DoNotUpdateLayout;
                if (Device.RuntimePlatform == Device.Android)
                    CustomLayout.DoNotUpdateLayout = false;
                (page.Content as CustomLayout).Children.Insert(0, page.toolbarView);
                if (Device.RuntimePlatform == Device.Android)
                    CustomLayout.DoNotUpdateLayout = save;
            } else if (showToolBar == false && (page.Content as CustomLayout).Children.Contains(page.toolbarView)) {
                (page.Content as CustomLayout).Children.Remove(page.toolbarView);
            }
        }

        internal ToolbarView toolbarView { get; set; }

        /// <summary>
        /// Swaps the stored width and height when the requested orientation differs from the
        /// current one. For example, 400×800 with landscape true becomes 800×400, and isLandscape
        /// turns true.
        /// </summary>
        protected static void RecalculateScreenSizes(bool landscape) {
            if (isLandscape != landscape) {
                var temp = ScreenWidth;
                ScreenWidth = ScreenHeight;
                ScreenHeight = temp;
                setScreenMode();
            }
        }

        private static void setScreenMode() {
            // Equal width and height count as portrait.
            isLandscape = ScreenWidth > ScreenHeight;
        }

        /// <summary>
        /// Reads the screen size once from the platform service, before any page exists;
        /// RecalculateScreenSizes keeps it current afterwards.
        /// </summary>
        static ContentPage()
        {
            ScreenWidth = DependencyService.Get<ISystemMethods>().ScreenWidth;
            ScreenHeight = DependencyService.Get<ISystemMethods>().ScreenHeight;
            setScreenMode();
        }

        private List<IconButton> addedBtns = new List<IconButton>();

        public ContentPage()
        {
            // Animation needs the stored preference, and on iOS it also needs CheckOSVersion(8, 4)
            // to pass.
            IsAnimated = Preference.GetState("AnimationStateKey", false) && (Device.RuntimePlatform != Device.iOS || DependencyService.Get<ISystemMethods>().CheckOSVersion(8, 4));
            _content = new CustomLayout()
            {
                Padding = new Thickness(0)
            };
            BackgroundColor = Theme.DefaultBgColor;
            
            toolbarView = new ToolbarView();
            // The toolbar is added before any child view, so it is first in the layout until
            // HasToolbarChanged removes it.
            _content.Children.Add(toolbarView);
            Content = _content;
            // Both floating buttons are only created here; layoutFloatingButton and
            // layoutAttachSharedFileButton add them to a layout later.
            floatButton = createFloatingButton(false);
            attachSharedFile = createFileSharedButton();
        }

        /// <summary>
        /// The icon, command and visibility are bound to the view model's AttachSharedFile
        /// properties, so the command binding takes over from the floating action command set in
        /// createFloatingButton.
        /// </summary>
        private FloatingButton createFileSharedButton() {
            FloatingButton floatingButton = createFloatingButton(false);
            floatingButton.SetBinding(IconButton.IconNameProperty, new Binding("AttachSharedFileIconName"));
            floatingButton.SetBinding(Button.CommandProperty, new Binding("AttachSharedFileCommand"));
            floatingButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("AttachSharedFileEnabled"));
            return floatingButton;
        }

        /// <summary>
        /// The button is square and sized to the toolbar bar height, with the icon at 80%; for
        /// example, bar 56 gives icon (int)44.8 = 44.
        /// </summary>
        private FloatingButton createFloatingButton(bool useDefaultBindings = true) {
            double itemSize = ToolbarView.BarHeight;
            FloatingButton floatingButton = new FloatingButton() {
                HeightRequest = itemSize,
                WidthRequest = itemSize,
                IconSize = (int)(itemSize * 0.8),
                BackgroundIndex = 0,
                TintColor = Theme.FloatingButtonTintColorStr,
                BackgroundColor = Theme.FloatingButtonBackgroundColor,
            };
            if (useDefaultBindings)
                floatingButton.SetDefaultBindings(true);
            floatingButton.Command = new Xamarin.Forms.Command(() => {
                floatingButtonAction();
            });
            // In the design app, a double tap is added on top of the single-tap command, to add a
            // command in design mode.
            if (App.IsDesignApp) {
                floatingDoubleTapGesture = new TapGestureRecognizer() { NumberOfTapsRequired = 2 };
                floatingDoubleTapGesture.Tapped += floatingDoubleTap;
                floatingButton.GestureRecognizers.Add(floatingDoubleTapGesture);
            }
            return floatingButton;
        }

        /// <summary>
        /// In design mode a tap opens the AssignClass design menu instead of running commands.
        /// </summary>
        private void floatingButtonAction() {
            BaseViewModel bvm = BindingContext as BaseViewModel;
            if (bvm != null && bvm.DesignModeEnabled) {
                bvm.DesignShowMenuOfType(CommandLinkType.AssignClass);
                return;
            }
            var cmds = (BindingContext as BaseViewModel)?.FloatingButtonCommands;
            // Without a BaseViewModel or with no commands, the tap is only logged.
            if (bvm == null || cmds == null || cmds.Count() == 0) {
                Logger.AddMessageToLog("Trying to execute floating button. "+(bvm == null ? "BindingContext is null" : (cmds==null ? "FloatingButtonCommands is null" : "commands count = 0")));
                return;
            }
            if (bvm.FloatCommandState == FloatCommandState.SingleCommand) {
                var cmd = cmds.FirstOrDefault();
                if (cmd != null) {
                    // A debug-only command that has a reason text shows that reason as a toast
                    // instead of running.
                    if (cmd.ValidForDebugModeOnly && !String.IsNullOrEmpty(cmd.ReasonForNotDisplaying)) {
                        DependencyService.Get<IToastManager>().ShowToast(cmd.ReasonForNotDisplaying);
                        return;
                    }
                    // The view model's ToolbarReferenceRecord is passed as the command parameter.
                    cmd.MenuItemCommand.Execute((BindingContext as BaseViewModel)?.ToolbarReferenceRecord);
                }
                return;
            } else if (bvm.FloatCommandState == FloatCommandState.SingleToMulti) {
                showFloatingCommands(cmds);
                return;
            } else  
                Logger.AddMessageToLog("Trying to execute floating button. Float command state is not defined. Impossible!!!!");
        }

        /// <summary>
        /// Toggles the fan. Opening rotates the button to 180 over 250 ms and builds buttons from
        /// the cached prevWidth and prevHeight, so it depends on an earlier LayoutChildren pass.
        /// Closing rotates back to 0 and removes every button in addedBtns.
        /// </summary>
        private void showFloatingCommands(IEnumerable<CommandLink> cmds) {
            CustomLayout cl = ChildView as CustomLayout;
            if (cl != null && floatButton != null) {
                floatButton.RotateTo(floatingsDisplayed ? 0 : 180, 250, Easing.CubicInOut);
                if (floatingsDisplayed) {
                    floatingsDisplayed = false;
                    if (addedBtns != null) {
                        foreach (var v in addedBtns)
                            cl.Children.Remove(v);
                        addedBtns.Clear();
                    }
                } else {
                    floatingsDisplayed = true;
                    layoutFloatingButtons(prevWidth, calculateChildViewHeight(prevHeight), true, cmds);
                }
            }
        }

        /// <summary>
        /// Does nothing unless the fan is open; because floatingsDisplayed is true here, the
        /// rotation always goes back to 0.
        /// </summary>
        public void HideFloatingCommands() {
            CustomLayout cl = ChildView as CustomLayout;
            if (cl != null && floatButton != null && floatingsDisplayed) {
                floatButton.RotateTo(floatingsDisplayed ? 0 : 180, 250, Easing.CubicInOut);
                floatingsDisplayed = false;
                if (addedBtns != null) {
                    foreach (var v in addedBtns)
                        cl.Children.Remove(v);
                    addedBtns.Clear();
                }
            }
        }

        /// <summary>
        /// Positions from the platform screen size, not the page's layout size, and centres the
        /// button vertically. For example, a 400-wide screen and a 56-wide button give x = 400 − 84
        /// = 316; in RTL, x = 28.
        /// </summary>
        protected void layoutAttachSharedFileButton() {
            CustomLayout cl = ChildView as CustomLayout;
            if (cl == null || attachSharedFile==null)
                return;
            ISystemMethods sm = DependencyService.Get<ISystemMethods>();
            var startX = Translate.RTL ? attachSharedFile.WidthRequest/2 :
                sm.ScreenWidth - attachSharedFile.WidthRequest * floatButtonMult;
            var startY = sm.ScreenHeight / 2 - attachSharedFile.HeightRequest / 2;
            CustomLayout.SetLayoutBounds(attachSharedFile, new Rectangle(startX, startY,
                                                            attachSharedFile.WidthRequest, attachSharedFile.HeightRequest));
            if (cl?.Children?.Contains(attachSharedFile) != true)
                cl?.Children?.Add(attachSharedFile);
        }

        /// <summary>
        /// Menu pages put the button in the root layout, and other pages put it in the child
        /// layout. A hidden button is removed and the fan is not relaid.
        /// </summary>
        protected void layoutFloatingButton(double width, double height) {
            CustomLayout cl = (this is TilesMenuView || this is MenuView) ?
                Content as CustomLayout : ChildView as CustomLayout;
            if (cl == null)
                return;
            if (!floatButton.IsVisible) {
                if (cl.Children.Contains(floatButton))
                    cl.Children.Remove(floatButton);
                return;
            }
            // The button starts one 1.5× slot above the bottom. It moves up one bar height when a
            // bottom OK/Cancel bar is present, and further up by the page toolbar when that
            // toolbar sits at the bottom.
            var startY = height - floatButton.HeightRequest * floatButtonMult;
            if ((this is CatalogListView || (BindingContext as PageViewModel)?.IsEditMode == true ||
                    (BindingContext as BaseViewModel)?.DesignModeEnabled == true) && OkCancelBar.OkCancelButtonsPosition == ViewPosition.Bottom) {
                startY -= ToolbarView.BarHeight;
            }
            // For a 56-unit button: extension = 42 and icon extension = 14, so x = width − 84 + 7
            // = width − 77 (LTR), or 42 − 7 = 35 (RTL).
            var actBtnExtention = floatButton.HeightRequest * floatButtonMult / 2;
            var iconBtnExtention = floatButton.WidthRequest - actBtnExtention;
            var actBtnX = Translate.RTL ? floatButton.WidthRequest * floatButtonMult / 2 - (iconBtnExtention / 2) :
                width - floatButton.WidthRequest * floatButtonMult + (iconBtnExtention / 2);
            if (pageToolbar != null && DisplaySettings.PageToolbarPosition == ViewPosition.Bottom)
                startY -= pageToolbarHeight();
            CustomLayout.SetLayoutBounds(floatButton, new Rectangle(actBtnX, startY, floatButton.WidthRequest,
                floatButton.HeightRequest));
            if (!String.IsNullOrEmpty(previousFloatIcon) && !previousFloatIcon.Equals(floatButton.IconName)) {
                floatButton.IconName = previousFloatIcon;
            }
            // If the button is already present in design mode, it is removed and re-added, which
            // moves it to the end of the children. The original icon is saved once, and the icon
            // becomes "expand".
            if (!cl.Children.Contains(floatButton))
                cl.Children.Add(floatButton);
            else {
                BaseViewModel bvm = BindingContext as BaseViewModel;
                if (bvm != null && bvm.DesignModeEnabled) {
                    cl.Children.Remove(floatButton);
                    if (String.IsNullOrEmpty(previousFloatIcon))
                        previousFloatIcon = floatButton.IconName;
                    floatButton.IconName = "expand";
                    cl.Children.Add(floatButton);
                }
            }
            // After the main button moves, the open fan is repositioned relative to its new
            // bounds.
            layoutFloatingButtons(width, height); 
        }

        /// <summary>
        /// Only works while the fan is open. With createNew false, it restacks the floating and
        /// rounded buttons already in the layout, skipping those from nonExpandableFloatingButtons.
        /// With createNew true, it builds one button per command.
        /// </summary>
        private void layoutFloatingButtons(double width, double height, bool createNew = false,
            IEnumerable<CommandLink> cmds = null) {
            CustomLayout cl = (this is TilesMenuView || this is MenuView) ?
                Content as CustomLayout : ChildView as CustomLayout;
            if (cl == null || !floatingsDisplayed) {
                if(cl==null)
                    Logger.AddMessageToLog("layoutFloatingButtons main layout is null");
                return ;
            }
            var nonExpandableButtons = nonExpandableFloatingButtons();
            var btns = cl.Children.Where(c => (c is FloatingButton || c is RoundedButton)).Except(nonExpandableButtons).ToList();
            // Each fan slot is half the 1.5× main slot tall and is stacked upward. For example,
            // height 56 gives slot 42 and step 63, so the first button's top is at main Y − 63.
            double actBtnExtention = floatButton.HeightRequest * floatButtonMult / 2;
            Rectangle rect = CustomLayout.GetLayoutBounds(floatButton);
            var startY = rect.Y - actBtnExtention * floatButtonMult;
            var startX = rect.X;
            if (!createNew) {
                if (btns == null || btns.Count == 0)
                    Logger.AddMessageToLog("layoutFloatingButtons: There are no floating buttons in mainview");
                foreach (var v in btns) {
                    var vWidth = v is RoundedButton ? v.WidthRequest : actBtnExtention;
                    CustomLayout.SetLayoutBounds(v, new Rectangle(startX, startY,
                        vWidth, actBtnExtention));
                    startY -= actBtnExtention * floatButtonMult;
                }
            } else if (createNew && cmds != null) {
                int ind = 1;
                foreach (var cmd in cmds) {
                    // Commands with floating text get a RoundedButton with the icon at the end;
                    // the others get a round FloatingButton.
                    bool showText = cmd.HasFloatingText;
                    IconButton btn = showText ? new RoundedButton() : (IconButton)new FloatingButton();
                    btn.HeightRequest = actBtnExtention;
                    btn.IconSize = (int)(actBtnExtention * 0.8);
                    // BackgroundIndex counts up from 1; the main button uses 0.
                    btn.BackgroundIndex = ind++;
                    btn.TintColor = Theme.FloatingButtonTintColorStr;
                    btn.BackgroundColor = Theme.FloatingButtonBackgroundColor;
                    // Buttons start transparent and fade in over 250 ms once added.
                    btn.Opacity = 0;
                    if (Device.RuntimePlatform == Device.UWP)
                        btn.TextColor = Theme.IconButtonDefaultTextColor;
                    if (showText)
                        btn.IconPosition = IconPosition.End;
                    btn.SetDefaultBindings(!showText);
                    btn.BindingContext = cmd;
                    btn.CommandParameter = (BindingContext as BaseViewModel)?.ToolbarReferenceRecord;
                    // A text button's width is the 1.5× slot plus the measured title, capped at
                    // the page width minus two slots. In LTR it is shifted left so its right edge
                    // lines up with the round buttons.
                    var btnWidth = showText ? actBtnExtention * floatButtonMult +
                        DependencyService.Get<ISystemMethods>().MeasureString(cmd.MenuItemTitle, btn.FontFamily, btn.FontSize) : actBtnExtention;
                    if (btnWidth > width - actBtnExtention * 2)
                        btnWidth = width - actBtnExtention * 2;
                    btn.WidthRequest = btnWidth;
                    var btnX = showText && !Translate.RTL ? startX - (btnWidth - actBtnExtention) : startX;
                    CustomLayout.SetLayoutBounds(btn, new Rectangle(btnX, startY,
                        btnWidth, actBtnExtention));
                    cl.Children.Add(btn);
                    // Tracked in addedBtns, so that collapsing removes exactly these buttons.
                    addedBtns.Add(btn);
                    btn.FadeTo(1.0, 250, Easing.CubicInOut);
                    startY -= actBtnExtention * floatButtonMult;
                }
            } else
                Logger.AddMessageToLog("layoutFloatingButtons no conditions was met");
        }

        /// <summary>
        /// Buttons in this list are never moved by the fan restacking; subclasses can add their
        /// own.
        /// </summary>
        protected virtual List<View> nonExpandableFloatingButtons() {
            return new List<View>() { floatButton, attachSharedFile };
        }

        public ToolbarView Toolbar => toolbarView;

        /// <summary>
        /// True when this page is the app's current page, or the current page of a NavigationPage
        /// main page.
        /// </summary>
        private bool isCurrent() {
            return App.INSTANCE.CurrentPage.Equals(this) || (App.INSTANCE.MainPage is NavigationPage && (App.INSTANCE.MainPage as NavigationPage).CurrentPage.Equals(this));
        }

        /// <summary>
        /// Places the toolbar below the status bar at its requested height, or gives it an empty
        /// rectangle when absent. The child fills the rest; for example, height 800, status 24 and
        /// toolbar 56 give child y = 80 and height 720.
        /// </summary>
        private void updateChildrenLayouts(double width, double height) {
            double h = (Content as CustomLayout).Children.Contains(toolbarView) ? toolbarView.HeightRequest : 0;
            if ((Content as CustomLayout).Children.Contains(toolbarView))
                CustomLayout.SetLayoutBounds(toolbarView, new Rectangle(0, ToolbarView.StatusBarHeight, width, h));
            else
                CustomLayout.SetLayoutBounds(toolbarView, new Rectangle(0, 0, 0, 0));
            CustomLayout.SetLayoutBounds(ChildView, new Rectangle(0, h + ToolbarView.StatusBarHeight, width, height - h - ToolbarView.StatusBarHeight));
            _content.WidthRequest = width;
            _content.HeightRequest = height;
            toolbarView.WidthRequest = width;
            // The popup container is sized to the whole page, and non-filter popups get a
            // full-width, full-height content rectangle.
            if (PopupViewContainer != null) {
                PopupViewContainer.AllocateSize(width, height);
                if (!(PopupViewContainer is FilterPopupView)) {
                    double popupWidth = PopupViewContainer is FilterPopupView ? PopupViewContainer.Content.WidthRequest : width;
                    CustomLayout.SetLayoutBounds(PopupViewContainer.Content, new Rectangle(0, 0, popupWidth, height));
                }
            }
        }

        protected bool RebuildingPage { get; set; } = false;
        protected bool RelayoutContentPage { get; set;  } = false; 

        protected override void LayoutChildren(double x, double y, double width, double height) {
            // Skips the pass when size and toolbar state are unchanged and no relayout was
            // requested, and always skips while RebuildingPage is set.
            if ((prevWidth == width && prevHeight == height && prevHasToolbar == HasToolbar && !RelayoutContentPage) || RebuildingPage)
                return;
            // The request flag is consumed before layout, so one request causes exactly one forced
            // pass; the copy decides the ForceLayout calls after base layout.
            var tmpRelayoutContentPage = RelayoutContentPage;
            RelayoutContentPage = false;
            prevHeight = height;
            prevWidth = width;
            prevHasToolbar = HasToolbar;
            updateChildrenLayouts(width, height);
            if (toolbarView != null) {
                // The toolbar, child and popup content are placed explicitly in the bounds just
                // computed, before base layout runs.
                Xamarin.Forms.Layout.LayoutChildIntoBoundingRegion(toolbarView, CustomLayout.GetLayoutBounds(toolbarView));
            }
            if (ChildView != null) {
                Xamarin.Forms.Layout.LayoutChildIntoBoundingRegion(ChildView, CustomLayout.GetLayoutBounds(ChildView));
            }
            if (PopupViewContainer?.Content != null) {
                Xamarin.Forms.Layout.LayoutChildIntoBoundingRegion(PopupViewContainer.Content, CustomLayout.GetLayoutBounds(PopupViewContainer.Content));
            }
            base.LayoutChildren(x, y, width, height);

            if (tmpRelayoutContentPage) {
                Toolbar.ForceLayout();
                var l = ChildView as Layout;
                if (l != null)
                    l.ForceLayout();
            }
            listWasReset = false;
        }

        /// <summary>
        /// Zeroing the cached size makes the next LayoutChildren run even at the same size;
        /// listWasReset stays true until that pass.
        /// </summary>
        internal virtual void ResetPageSize() {
            prevWidth = prevHeight = 0d;
            listWasReset = true;
        }

        protected override void OnSizeAllocated(double width, double height) {
            base.OnSizeAllocated(width, height);
            if (PopupMenu.IsVisble) {
                PopupMenu.Relayout();
            }
        }

        /// <summary>
        /// Subtracts the visible bar height, only when there is a toolbar, and the status bar; for
        /// example, 800 − (48 + 24) = 728 with a 48 bar.
        /// </summary>
        protected double calculateChildViewHeight(double height)
        {
            height -= (HasToolbar ? ToolbarView.barVisibleHeight : 0) + ToolbarView.StatusBarHeight;
            return height;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // A null context is the signal to release resources; any other context refreshes the
            // floating button.
            if (BindingContext == null)
                DisposeResources();
            else {
                updateFloatingButton();
            }
        }

        /// <summary>
        /// The icon is "expand" in design mode or multi-command mode, and otherwise the first
        /// command's icon, which is null when there are none. The button shows when commands exist,
        /// or in design mode on a non-menu model.
        /// </summary>
        protected void updateFloatingButton() {
            BaseViewModel bvm = BindingContext as BaseViewModel;
            if (bvm == null)
                return;
            floatButton.IconName = (bvm.DesignModeEnabled || bvm.FloatCommandState == FloatCommandState.SingleToMulti) ?
                "expand" : (((BindingContext as BaseViewModel)?.FloatingButtonCommands)?.FirstOrDefault()?.MenuItemIcon);
            var cmds = (BindingContext as BaseViewModel)?.FloatingButtonCommands;
            floatButton.IsVisible = (cmds != null && cmds.Count() > 0) || (bvm.DesignModeEnabled && !(bvm is MenuViewModel));
            // A single debug-only command gets a fixed grey-hex background.
            if (bvm.FloatCommandState == FloatCommandState.SingleCommand && cmds!=null && cmds.Count() > 0 && cmds.ElementAt(0).ValidForDebugModeOnly)
                floatButton.BackgroundColor = Color.FromHex("bcbcbc");
        }

        /// <summary>
        /// Detaches the double-tap handler, clears the floating button's context and parameter, and
        /// releases the drag menu, toolbar and page toolbar; afterwards floatButton is null.
        /// </summary>
        public virtual void DisposeResources() {
            if (dragMenu != null)
                dragMenu.Dispose();
            if (toolbarView != null)
                toolbarView.DisposeResources();
            if (floatingDoubleTapGesture != null) {
                floatingDoubleTapGesture.Tapped -= floatingDoubleTap;
            }
            floatButton.BindingContext = null;
            floatButton.CommandParameter = null;
            floatButton = null;
            if (pageToolbar != null)
                pageToolbar.Dispose();
            pageToolbar = null;
        }


        /// <summary>
        /// Creates the converter on first read and reuses it for the page's lifetime.
        /// </summary>
        public IValueConverter StatusToColor {
            get {
                if (statusToColor == null)
                    statusToColor = new RecordColorFromStatus();
                return statusToColor;
            }
        }

        /// <summary>
        /// For 250 ms the static flag blocks zoom animations and DesignRemoveDragMenu on every
        /// page.
        /// </summary>
        internal static void StartAnimationCooldown() {
            AnimationCooldown = true;
            Task.Run(async () => {
                await Task.Delay(250);
                AnimationCooldown = false;
            });
        }

        internal static bool AnimationCooldown { get;private set; } = false;

        /// <summary>
        /// Scales to 1.1 and back to 1.0 on the UI thread, each step taking length ms, so 500 ms by
        /// default.
        /// </summary>
        public static void AnimateViewZoomInZoomOut(View v, uint length = 250, Easing easing = null) {
            if (v != null && !AnimationCooldown) {
                Device.BeginInvokeOnMainThread(async () => {
                    await v.ScaleTo(1.1, length, easing);
                    await v.ScaleTo(1.0, length, easing);
                });
            }
        }

        public bool IsAnimated { get; private set; }

        /// <summary>
        /// False for InProcess or Report records or without a BaseViewModel. Otherwise the title
        /// (model Title, or the page Title) is measured at the title bar font. It fits only when
        /// its width is positive and below the available space, and its wrapped height is at most
        /// one bar. It reads titleBar.TitleSize, so titleBar must be set first.
        /// </summary>
        public bool ToolbarHasSpaceForTitle {
            get {
                BaseViewModel bvm = BindingContext as BaseViewModel;
                if (bvm == null || bvm.RecordStatus==Status.InProcess || bvm.RecordStatus == Status.Report)
                    return false;
                double availableWidth = toolbarView != null ? toolbarView.SpaceForTitle : 0;
                var text = (BindingContext as BaseViewModel)?.Title ?? this.Title;
                var fontSize = titleBar.TitleSize;
                var size = DependencyService.Get<ISystemMethods>().MeasureString(text, Theme.DefaultFontFamily, fontSize);
                var height = DependencyService.Get<ISystemMethods>().MeasureStringHeight(text, Theme.DefaultFontFamily, fontSize, availableWidth);
                return size > 0 && availableWidth > 0  && size < availableWidth && height <= ToolbarView.BarHeight;
            }
        }

        protected TitleBar titleBar { get; set; }

        /// <summary>
        /// Returns the vertical space the title bar takes at the top of the child layout, or 0 for
        /// an empty child. It also tells the model whether the title moves onto the toolbar, which
        /// needs no edit mode, enough space and no page icons.
        /// </summary>
        protected double allocateTitleBar(double width, double height) {
            var content = ChildView as Layout<View>;
            if (content == null ||
                content.Children == null || content.Children.Count == 0)
                return 0;
            bool isEditMode = this is PageView && (this as PageView).IsEditMode;
            bool fastLayouts = (this is PageView) && (this as PageView).hasFastLayouts;
            bool hasTitleOnToolbar = !isEditMode && ToolbarHasSpaceForTitle && noPageIcons;
            (BindingContext as BaseViewModel).HasTitleOnToolbar = hasTitleOnToolbar;
            (BindingContext as BaseViewModel).UpdateToolbarTitle();
            // With fast layouts, the bar is not moved; only its height plus 1 is reported when
            // visible.
            if (fastLayouts && (BindingContext as PageViewModel)?.UseFastLayouts == true) {
                if (titleBar == null || !titleBar.IsVisible)
                    return 0;
                else
                    return titleBar.HeightRequest + 1;
            }
            if (hasTitleOnToolbar) {
                if (titleBar != null && content.Children.Contains(titleBar))
                    content.Children.Remove(titleBar);
                return 0;
            }
            double y = 0;
            if (titleBar != null && titleBar.IsVisible) {
                if (!content.Children.Contains(titleBar))
                    content.Children.Add(titleBar);
                titleBar.RelayoutView();
                // The bar gets one extra unit of height; for example, a 40-unit bar returns 41.
                double newHeight = titleBar.HeightRequest + 1;
                CustomLayout.SetLayoutBounds(titleBar, new Rectangle(0, y, width,
                    newHeight));
                y += newHeight; 
            } else if (titleBar != null && content.Children.Contains(titleBar)) {
                content.Children.Remove(titleBar);
            }
            return y;
        }

        protected OkCancelBar okCnacelDesignButtons { get; set; }

        /// <summary>
        /// Created on first use with the plus icon; a tap asks designAddNewCommand for an
        /// AssignClass command.
        /// </summary>
        protected FloatingButton designPlusButton {
            get {
                if (_designPlusButton == null) {
                    _designPlusButton = createDesignFloatingButton();
                    _designPlusButton.IconName = designButtonIconPlus;
                    _designPlusButton.Command = new Xamarin.Forms.Command(() => {
                        designAddNewCommand(CommandLinkType.AssignClass);
                    });
                }
                return _designPlusButton;
            }
        }

        protected virtual bool addDesignPlusCommand {
            get {
                return this.BindingContext is MenuViewModel;
            }
        }

        /// <summary>
        /// By default only a MenuViewModel context adds a command; subclasses decide for other
        /// pages.
        /// </summary>
        protected virtual void designAddNewCommand(CommandLinkType cmdType) {
            if (addDesignPlusCommand) {
                var menu = BindingContext as MenuViewModel;
                if(menu!=null)
                    menu.DesignAddCommand();
            }
        }

        /// <summary>
        /// Builds the OK/Cancel/Save bar once, bound to the design mode flag and design commands;
        /// placing it in a layout is left to the caller.
        /// </summary>
        protected virtual void addDesignViews() {
            if (okCnacelDesignButtons == null) {
                okCnacelDesignButtons = new OkCancelBar(false) { 
                    Mode = OkCancelMode.OkCancelSave,
                    HorizontalOptions= LayoutOptions.FillAndExpand,  
                };
                okCnacelDesignButtons.SetBinding(IsVisibleProperty, new Binding("DesignModeEnabled"));
                okCnacelDesignButtons.OkButton.SetBinding(Button.CommandProperty, new Binding("DesignOkCommand"));
                okCnacelDesignButtons.CancelButton.SetBinding(Button.CommandProperty, new Binding("DesignCancelCommand"));
            }
        }

        private FloatingButton createDesignFloatingButton() {
            double itemSize = ToolbarView.BarHeight;
            FloatingButton floatingButton = new FloatingButton() {
                HeightRequest = itemSize,
                WidthRequest = itemSize,
                IconSize = (int)(itemSize * 0.8),
                BackgroundIndex = 0,
                TintColor = Theme.FloatingButtonTintColorStr,
                BackgroundColor = Theme.FloatingButtonBackgroundColor,
            };
            return floatingButton;
        }

        /// <summary>
        /// Mirrors the floating button horizontally for the plus button; for example, screen 400,
        /// button x 323 and plus width 56 give x = 21. An unplaced button falls back to half its
        /// width from the left and 2.5 bars above the screen bottom.
        /// </summary>
        protected void layoutDesignFloatinButtons() {
            var prevPosition = CustomLayout.GetLayoutBounds(floatButton);
            ISystemMethods sm = DependencyService.Get<ISystemMethods>();
            if (floatButton != null) {
                if (prevPosition.Width <= 0 || prevPosition.Height <= 0) {
                    prevPosition = new Rectangle(floatButton.WidthRequest / 2, sm.ScreenHeight - ToolbarView.BarHeight * 2.5,
                                floatButton.WidthRequest, floatButton.HeightRequest);
                }
            }
            var newPosition = floatButton != null ? new Rectangle(sm.ScreenWidth - prevPosition.X- designPlusButton.WidthRequest,
                                prevPosition.Y, prevPosition.Width, prevPosition.Height) : Rectangle.Zero;
            var lastPosition = CustomLayout.GetLayoutBounds(designPlusButton);
            CustomLayout.SetLayoutBounds(designPlusButton, newPosition);

            CustomLayout main = Content as CustomLayout;

            if (main != null) {
                BaseViewModel model = BindingContext as BaseViewModel;
                if (model != null) {
                    if (!model.DesignModeEnabled && main.Children.Contains(designPlusButton)) {
                        main.Children.Remove(designPlusButton);
                    } else if (model.DesignModeEnabled && addDesignPlusCommand) {
                        // Remove and re-add happens only when the position changed, which brings
                        // the plus button to the front of the root layout.
                        if (lastPosition.X != newPosition.X || lastPosition.Y != newPosition.Y) {
                            main.Children.Remove(designPlusButton);
                            main.Children.Add(designPlusButton);
                        }
                    }
                }
            }
        }

        internal void DisplayDesignFloatButton(bool addAction = false, bool visible = false) {
            CustomLayout cl = Content as CustomLayout;
            if (cl != null) {
                BaseViewModel bvm = BindingContext as BaseViewModel;
                if (bvm != null) {
                    changeDesignButtonUI(visible, addAction);
                    // Adds the plus button in design mode; outside design mode it is removed only
                    // where addDesignPlusCommand allows it.
                    if (bvm.DesignModeEnabled && !cl.Children.Contains(designPlusButton))
                        cl.Children.Add(designPlusButton);
                    else if (!bvm.DesignModeEnabled && addDesignPlusCommand && cl.Children.Contains(designPlusButton)) {
                        cl.Children.Remove(designPlusButton);
                    }
                }
            }
        }

        /// <summary>
        /// A double tap adds an AssignClass command, but only while the model is in design mode.
        /// </summary>
        private async void floatingDoubleTap(object sender, EventArgs e) {
            BaseViewModel bvm = BindingContext as BaseViewModel;
            if (bvm != null && bvm.DesignModeEnabled) {
                await bvm.DesignAddCommandOfType(CommandLinkType.AssignClass);
            }
        }

        protected void changeDesignButtonUI(bool isActive = false, bool isAddAction = false) {
            // The plus button shows only on menu and tile-menu pages, and is then repositioned.
            designPlusButton.IsVisible = this is MenuView || this is TilesMenuView;
            layoutDesignFloatinButtons();
        }

        /// <summary>
        /// Forwards to the app's current page when it is a ContentPage; otherwise nothing happens.
        /// </summary>
        public static void DesignShowMenu(View v) {
            ((App.INSTANCE.CurrentPage as ContentPage))?.designShowMenu(v);
        }

        internal static void DesignRemoveDragMenu() {
            if (!AnimationCooldown)
                ((App.INSTANCE?.CurrentPage as ContentPage))?.designRemoveDragMenu();
        }

        public static bool DesignMenuDisplayed {
            get {
                return ((App.INSTANCE.CurrentPage as ContentPage))?.PageDesignMenuDisplayed ?? false;
            }
        }

        /// <summary>
        /// True only when a drag menu exists and is currently a child of the root layout.
        /// </summary>
        internal bool PageDesignMenuDisplayed {
            get {
                if (dragMenu != null) {
                    var ml = Content as CustomLayout;
                    if (ml != null)
                        return ml.Children.Contains(dragMenu);
                }
                return false;
            }
        }

        /// <summary>
        /// Needs a view with a binding context. When the page context is a BaseViewModel, design
        /// mode must be on.
        /// </summary>
        protected void designShowMenu(View v) {
            if (v == null || v.BindingContext == null)
                return;
            CustomLayout main = Content as CustomLayout;
            if (main != null) {
                BaseViewModel model = BindingContext as BaseViewModel;
                if (model != null && model.DesignModeEnabled==false)
                    return;
            } else
                return;
            if (dragMenu != null && main.Children.Contains(dragMenu))
                main.Children.Remove(dragMenu);
            bool cmdLink = v.BindingContext is CommandLink;
            bool primary = isPrimary(v);
            // The existing menu is reused when its command-link and primary kind match the tapped
            // view; otherwise a new one is built for that context.
            var recreateMenu = dragMenu == null || dragMenu.iscmdLink != cmdLink || dragMenu.isprimary != primary; 
            if(recreateMenu)
               dragMenu = new DragMenuLayout(v.BindingContext, cmdLink,primary);
            dragMenu.UpdateBindingContext(v, !recreateMenu);
            var menuPosition = menuStartPosition(v);
            CustomLayout.SetLayoutBounds(dragMenu, new Rectangle(menuPosition.X, menuPosition.Y ,
                            dragMenu.WidthRequest, dragMenu.HeightRequest));

            if (!main.Children.Contains(dragMenu))
                main.Children.Add(dragMenu);
        }

        /// <summary>
        /// Page and list fields are always primary. Command links are primary when flagged, when
        /// shown by a DesignUpperLayout, or when their type opens a menu, toolbar, view, catalog,
        /// plugin page or tiles menu.
        /// </summary>
        private bool isPrimary(View v) {
            if (v.BindingContext is PageField || v.BindingContext is ListField)
                return true;
            var cmdLink = v.BindingContext as CommandLink;
            if (cmdLink == null)
                return false;
            if (cmdLink.IsPrimary)
                return true;
            if (v is DesignUpperLayout)
                return true;
            switch (cmdLink.LinkType) {
                case CommandLinkType.OpenMenu:
                case CommandLinkType.OpenToolbar:
                case CommandLinkType.TitleMenu:
                case CommandLinkType.OpenView:
                case CommandLinkType.OpenNewView:
                case CommandLinkType.OpenItemsCatalog:
                case CommandLinkType.PluginPage:
                case CommandLinkType.OpenTilesMenu:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Converts the view's bounds to page coordinates by adding the Y of its list or vertical
        /// scroll container. Page-view command links are lifted by the page toolbar height.
        /// </summary>
        private Point menuStartPosition(View v) {
            if (v == null)
                return Point.Zero;
            double barHeight = ToolbarView.BarHeight;
            int margin = 20;
            ISystemMethods sm = DependencyService.Get<ISystemMethods>();
            double screenWidth = sm.ScreenWidth;
            var startPosition = CustomLayout.GetLayoutBounds(v);
            var startX = startPosition.X;
            var startY = startPosition.Y;
            if (this is RecordListView)
                startY += CustomLayout.GetLayoutBounds((ChildView as CustomLayout)?.Children.FirstOrDefault(ch => ch is ListView)).Y;
            else if (this is PageView) {
                startY += CustomLayout.GetLayoutBounds((ChildView as CustomLayout)?.Children.FirstOrDefault(
                    ch => (ch as ScrollView)?.Orientation == ScrollOrientation.Vertical)).Y;
                if (v.BindingContext is CommandLink)
                    startY -= pageToolbarHeight();
            }else if(this is MenuView) {
                startY += CustomLayout.GetLayoutBounds((ChildView as CustomLayout)?.Children.FirstOrDefault(
                    ch => (ch as ListView) != null)).Y;
            }
            // Keeps the menu on screen horizontally: overflow pins it 20 units from the right
            // edge, and x = 0 becomes 20.
            if (startX + dragMenu.WidthRequest > screenWidth) {
                startX = screenWidth - dragMenu.WidthRequest - margin;
            } else if (startX == 0) {
                startX = margin;
            }
            var vHeight = (v.HeightRequest > 0 ? v.HeightRequest : CustomLayout.GetLayoutBounds(v).Height);
            // Puts the menu above the view when there is room over the bar; otherwise below. For
            // example, y 500, menu 200, bar 56: 500 − 220 = 280 > 56, so y = 500 − 180 = 320.
            if (startY - dragMenu.HeightRequest - margin > barHeight) {
                startY = startY - (dragMenu.HeightRequest - margin);
            } else {
                startY = startY + v.HeightRequest + margin;
            }
            // A position still under the bar is pushed below the view, and one running off the
            // bottom is pulled up to leave 40 units.
            if (startY < barHeight) {
                startY = startY + dragMenu.HeightRequest + vHeight + 2 * margin;
            } else if (startY + dragMenu.HeightRequest > sm.ScreenHeight) {
                startY = sm.ScreenHeight - dragMenu.HeightRequest - 2 * margin;
            }
            return new Point(startX, startY);
        }

        /// <summary>
        /// Runs on the UI thread and re-checks membership after a 20 ms delay, because the menu may
        /// already have been removed.
        /// </summary>
        protected void designRemoveDragMenu() {
            if (dragMenu == null)
                return;
            Device.BeginInvokeOnMainThread(async () => {
                var main = Content as CustomLayout;
                if (main == null || !main.Children.Contains(dragMenu))
                    return;
                await Task.Delay(20);
                if(main != null && main.Children.Contains(dragMenu))
                    main.Children.Remove(dragMenu);

            });
        }

        internal void ResetDesignButtonsColor() {
            changeDesignButtonUI();
        }

        /// <summary>
        /// Empty hook; subclasses add or remove their design-mode views here.
        /// </summary>
        protected virtual void addRemoveDesignModeChanges(bool add) { }

        protected bool isDesignMode {
            get {
                BaseViewModel bvm = BindingContext as BaseViewModel;
                return bvm != null && bvm.DesignModeEnabled;
            }
        }

        /// <summary>
        /// The pageToolbar wrappers below do nothing when no page toolbar was created here.
        /// </summary>
        protected void createPageToolbar(bool hasIcons = true) {
            pageToolbar = new PageToolbar(this, hasIcons);
        }

        protected void AddRemovePageToolbar(Layout<View> view, bool add, int index = -1) {
            if (pageToolbar != null && view != null) {
                pageToolbar.AddRemovePageToolbar(view, add, index);
            }
        }

        protected virtual void updatePageToolBarSize(double width, double height) {
            pageToolbar?.updatePageToolBarSize(width,height);
        }

        protected void layoutPageToolbar(double startX, double startY) {
            pageToolbar?.LayoutView(startX, startY);
        }

        protected bool isPageToolbarView(View v) {
            return pageToolbar?.IsPageToolbarView(v) ?? false;
        }

        protected void ReducePageToolbar() {
            pageToolbar?.ReducePageToolbar();
        }

        protected void pageToolbarUpdateBindingContext() {
            pageToolbar?.UpdateBindingContext();
        }

        protected void pageToolbarAnimateExpand() {
            pageToolbar?.pageToolbarAnimateExpand();
        }

        protected void pageToolbarUpdateBindingContext(List<CommandLink> expanded) {
            pageToolbar?.UpdateBindingContext(expanded);
        }

        /// <summary>
        /// Reduced height of the page toolbar, or 0 without one; it lifts the floating button and
        /// drag menu.
        /// </summary>
        protected double pageToolbarHeight() {
            if (pageToolbar == null)
                return 0;
            return pageToolbar.ReducedHeight(true);
        }

        protected bool pageToolbarIsVisible() {
            return pageToolbar?.IsVisble() ?? false;
        }

        protected void pageToolbarScrollToSelected() {
            if (pageToolbar != null)
                pageToolbar.ScrollToSelected();
        }

        protected void pageToolbarStartDesignMode() {
            if (pageToolbar != null)
                pageToolbar.StartDesignMode();
        }

        protected void pageToolbarEndDesignMode() {
            if (pageToolbar != null)
                pageToolbar.EndDesignMode();
        }

        protected bool pageToolbarExpanded {
            get {
                return pageToolbar!=null && pageToolbar.expanded;
            }
        }
    }
}
