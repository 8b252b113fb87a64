/*
 * Base for full-screen popup pages that show a title bar (or a search view in its place),
 * subclass-supplied content and an OK/Cancel bar, all stacked inside a screen-sized backdrop
 * layout. The constructor builds that backdrop and wires a tap on it to remove the popup;
 * AddPopupToView then inserts it into the current page's root layout. Sizing runs through
 * allocatePopup on layout passes and binding context changes: setWidth gives every part the popup
 * width, getAndSetHeight sums title, buttons and the subclass's content height capped at
 * popupHeight, and Position picks the top-left corner before the visible children are stacked
 * downward. RemovePopupFromView detaches the backdrop and clears the binding contexts.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PriraLix.MobileErp
{

    public abstract class PopupView : ContentPage
    {
 

        /// <summary>
        /// Fraction of the measured screen width used as the margin for top-left placement; with a
        /// 360 wide screen TopLeftStartPoint becomes 10.8.
        /// </summary>
        protected const double paddingPercentage = .03;


        public const int SmallSeparatorHeight = 1;
        public const int BigSeparatorHeight = 2;

        /// <summary>
        /// Status bar height subtracted on Android when centring vertically, in place of
        /// ToolbarView.StatusBarHeight used on other platforms.
        /// </summary>
        protected const int androidStatusBarHeight = 24;

        /// <summary>
        /// Turns the bound Title into visibility for the title bar: null or empty gives false, any
        /// other text true. Only Convert is used, since the binding runs from the view model to the
        /// view.
        /// </summary>
        private class StringToBoolClass : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return !string.IsNullOrEmpty(( string ) value);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Shows the OK/Cancel bar for every ButtonsMode except OkCancelMode.None.
        /// </summary>
        private class ButtonsVisibleConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                var mode = ( OkCancelMode ) value;
                return mode != OkCancelMode.None;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Base size for title buttons, and the minimum title bar height when the title button is
        /// shown.
        /// </summary>
        protected double standardSize
        {
            get { return ToolbarView.ButtonSize; }
        }

        /// <summary>
        /// When true, getAndSetHeight caps the total height at popupHeight; subclasses can override
        /// it to let the popup grow.
        /// </summary>
        protected virtual bool restrictHeight
        {
            get { return true; }
        }

        /// <summary>
        /// Decides where allocatePopup places the popup; it is bound in the constructor to the view
        /// model's Position and defaults to Center.
        /// </summary>
        public static BindableProperty PositionProperty = BindableProperty.Create(
            "Position",
            typeof(PopupPosition),
            typeof(PopupView),
            defaultValue: PopupPosition.Center,
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Recognizer attached to the full-screen backdrop; its Tapped handler is removed in
        /// DisposeResources.
        /// </summary>
        private TapGestureRecognizer removePopupTapRecognizer;

        public double TopLeftStartPoint
        {
            get
            {
                // Zero marks the value as not yet computed. Reading PopupWidth first makes sure
                // screenWidth has been measured, since that getter fills screenWidth when it is
                // not positive.
                if (this.topLeftStartPoint == 0)
                {
                    var v = this.PopupWidth;
                    this.topLeftStartPoint = this.screenWidth * paddingPercentage;
                }

                return this.topLeftStartPoint;
            }
        }

        private double topLeftStartPoint;
        /// <summary>
        /// Horizontal offset of the backdrop inside the page's root layout when it is added.
        /// </summary>
        protected double popupStartX { get; set; }

        protected SearchView searchView = new SearchView();
        
        // This is  mainContainer's content that is created in the createPopupContent function. It must be filled in each controller. 
        protected View popupContent { get; set; }

        /// <summary>
        /// Set once the backdrop has been added and cleared when it is removed, so
        /// RemovePopupFromView only removes content that was actually added.
        /// </summary>
        private bool popupContentVisible { get; set; } = false;

        protected CustomLayout mainContainer { get; set; }

        public PopupPosition Position
        {
            get { return ( PopupPosition ) GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        /// <summary>
        /// Built lazily on first access, so createPopupTitleBar runs once and also fills
        /// titleLabel, eraserButton and searchButton.
        /// </summary>
        protected Layout<View> popupTitleBar
        {
            get
            {
                if (this._popupTitleBar != null)
                {
                    return this._popupTitleBar;
                }
                else
                {
                    this._popupTitleBar = this.createPopupTitleBar();
                    return this._popupTitleBar;
                }
            }
        }

        /// <summary>
        /// Attaches the popup to the current page's root layout on the main thread. The task
        /// completes with true when shown and false when there is no page content. If an exception
        /// is thrown, it is logged and the task completes with false.
        /// </summary>
        public async Task<bool> AddPopupToView(View view)
        {
            // The UI work runs on the main thread, so the result is handed back through this
            // completion source that the caller awaits.
            var result = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // Any view other than the current page's content is replaced by that content,
                    // so the popup goes onto the page being shown.
                    if (view == null || view != (App.INSTANCE?.CurrentPage as ContentPage)?.Content )
                    {
                        view = (App.INSTANCE?.CurrentPage as ContentPage)?.Content; 
                    }  
                    
                    if (view != null)
                    {
                        var systemMethods = DependencyService.Get<ISystemMethods>();

                        ( view as CustomLayout ).Children.Add(this.Content);
                        if (!( this is FilterPopupView ))
                        {
                            // The backdrop covers the whole screen starting at popupStartX;
                            // FilterPopupView instances keep whatever bounds they already have.
                            CustomLayout.SetLayoutBounds(this.Content, new Rectangle(this.popupStartX, 0, systemMethods.ScreenWidth, systemMethods.ScreenHeight));
                        }
                     
                        ( view as CustomLayout ).ForceLayout();
                        ( this.Content as CustomLayout )?.ForceLayout();
                        // Layout is forced on the root and on the backdrop, and the main view is
                        // laid out, before the subclass hook animatePopupAppearing runs.
                        CustomLayout.LayoutMainView(this.Content);
                        this.animatePopupAppearing();
                        this.popupContentVisible = true;
                        result.SetResult(true);
                    }
                    else
                    {
                        // With no page content to attach to, the navigation flag is cleared, as in
                        // the failure path below.
                        App.INSTANCE.NavigationInProgress = false;
                        result.SetResult(false);
                    }
                }
                catch (Exception e)
                {
                    Logger.AddErrorToLog(e);
                    App.INSTANCE.NavigationInProgress = false;
                    // TrySetResult does nothing if a result was already set before the exception.
                    result.TrySetResult(false);
                }

            });


            return await result.Task;
        }

        /// <summary>
        /// Subclasses return the content height given usedHeight, the height already taken by the
        /// title bar and buttons; getAndSetHeight may shrink the returned value to fit.
        /// </summary>
        protected abstract double getContentHeight(double usedHeight);

        /// <summary>
        /// Hook run after the backdrop has been added and laid out; it is empty by default.
        /// </summary>
        protected virtual void animatePopupAppearing()
        {
        }

        /// <summary>
        /// Returns false only when canRemove is false. While the view model's task is not
        /// completed, removal goes through its RemovePopupCommand instead of removing the backdrop
        /// here. Either way the binding contexts are then cleared, the view model gets
        /// OnDisappearing, the view is laid out again and the keyboard is hidden.
        /// </summary>
        public virtual bool RemovePopupFromView(View view)
        {
            if (!this.canRemove)
            {
                return false;
            }

            if (this.BindingContext is IPopupViewModel
                && !( this.BindingContext as IPopupViewModel ).TaskCompleted)
            {
                ( this.BindingContext as IPopupViewModel ).RemovePopupCommand.Execute(null);
            }
            else
            {
                // Remove the content only if it is already visible.
                if (view != null
                    && this.popupContentVisible
                    && this.Content != null
                    && view is CustomLayout)
                {
                    try
                    {
                        ( view as CustomLayout ).Children?.Remove(this.Content);
                    }
                    catch (Exception e)
                    {
                        Logger.AddMessageToLog("PopupView remove popup from view failed, see next message");
                        Logger.AddErrorToLog(e);
                    }

                    this.popupContentVisible = false;
                }
            }
         
            if (this.Content != null)
                this.Content.BindingContext = null;
            // OnDisappearing is called before the page's context is set to null, while the view
            // model can still be reached through it.
            if (this.BindingContext is BaseViewModel)
                ( this.BindingContext as BaseViewModel ).OnDisappearing();

            this.BindingContext = null;

            CustomLayout.LayoutMainView(view);
            DependencyService.Get<ISystemMethods>().HideKeyboard();
            return true;
        }

        /// <summary>
        /// Sets screenWidth to -1 so the next PopupWidth read measures the screen again, then
        /// reallocates the popup with the new width.
        /// </summary>
        public void AllocateSize(double width, double height)
        {
            this.screenWidth = -1;
            this.allocatePopup();
        }

        /// <summary>
        /// The backdrop is stretched to the page size on every layout pass. The popup is allocated
        /// only once a binding context exists, since its sizing reads the view model. Errors are
        /// logged and that pass is dropped.
        /// </summary>
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            try
            {
                this.mainContainer.WidthRequest = width;
                this.mainContainer.HeightRequest = height;
                if (this.BindingContext != null)
                {
                    this.allocatePopup();
                }

                base.LayoutChildren(x, y, width, height);
            }
            catch (Exception exception)
            {
                Logger.AddErrorToLog(exception);
            }
        }

        // Sometimes binding context is set after the constructor completed, and we miss the height calculation.
        // We therfore do it here, to ensure that we do it in all necessary circumstances.
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            this.Content.BindingContext = this.BindingContext;
            
            if (this.BindingContext != null)
            {
                // Resetting prevPopupHeight stops getAndSetHeight from reusing a height measured
                // for the previous view model.
                this.prevPopupHeight = -1;
                this.allocatePopup();
            }
        }

        /// <summary>
        /// The title bar, search view, content and buttons all take PopupWidth, so they line up
        /// when stacked; this replaces the narrower width the buttons got in createOkCancelButtons.
        /// </summary>
        private void setWidth()
        {
            var titleBar = this.popupTitleBar;
            var popupContent = this.popupContent;

            double width;

            width = this.popupButtons.WidthRequest = this.searchView.WidthRequest = this.PopupWidth;
            popupContent.WidthRequest = width;
            titleBar.WidthRequest = width;
        }

        // prevPopupHeight is used in case we are in a search dialog box in which we enter a search string.
        private double getAndSetHeight()
        {
            // View models that are not IPopupViewModel get height 0, and nothing is resized.
            if (!( this.BindingContext is IPopupViewModel baseVM ))
            {
                // This is probably a menuPopup which has no such ViewModel.
                return 0;
            }

            // We may not want to recalculate height in case the search rectangle is visible.
            // We ow only calculate the entire height once, though do ignore all future calculations if we are at a search dialog box.
            double height = 0;
            // The previous total is reused only when the subclass opts in, search is showing and a
            // height was already computed; otherwise the code falls through and measures again.
            if (this.dontRecalculateHeight)
            {
                if (( this.BindingContext as BaseViewModel )?.IsSearchVisible ?? false)
                {
                    if (this.prevPopupHeight > 0)
                    {
                        return this.prevPopupHeight;
                    }
                }
            }

            if (!string.IsNullOrEmpty(this.Title) && this.popupTitleBar != null)
            {
                var titleHeight = this.calculateTitleHeight() + this.popupTitleBar.Padding.Top;

                // With the title button shown, the bar is at least standardSize tall; e.g. a
                // measured 30 with standardSize 40 gives 40, while 55 stays 55.
                this.popupTitleBar.HeightRequest = baseVM.TitleButtonVisible && titleHeight < this.standardSize ? this.standardSize : titleHeight;

                // The search view takes the title bar's height, so swapping the two does not
                // change the popup's height.
                this.searchView.HeightRequest = this.popupTitleBar.HeightRequest;

                // Just in case we got a new height.
                this.searchView.ResetHeight(this.searchView.HeightRequest);

                height += this.popupTitleBar.HeightRequest;

            }

            if (baseVM.ButtonsMode != OkCancelMode.None)
            {
                height += this.popupButtons != null ? this.popupButtons.HeightRequest : 0;
            }
            else
            {
                // Without buttons, two units are still reserved at the bottom.
                height += 2;
            }

            var popupContentHeight = this.getContentHeight(height);
            var totalHeight = popupContentHeight + height;
            // Example: title 40 plus buttons 42 gives 82; content 600 makes 682, above a
            // popupHeight of 512 (0.8 of a 640 screen), so the total becomes 512 and the content
            // 430.
            if (totalHeight > this.popupHeight && this.restrictHeight)
            {
                totalHeight = this.popupHeight;
                popupContentHeight = this.popupHeight - height;
            }

            if (this.popupContent != null)
            {
                this.popupContent.HeightRequest = popupContentHeight;
            }

            // Stored for the search-visible reuse above.
            this.prevPopupHeight = totalHeight;
            return totalHeight;
        }

        /// <summary>
        /// Measures the wrapped title at the width left after the title button (when shown), the
        /// label padding on both sides and the bar's horizontal padding, rounds up and adds 10.
        /// Without a binding context it returns standardSize.
        /// </summary>
        protected virtual int calculateTitleHeight()
        {
            if (this.BindingContext == null)
            {
                return (int)this.standardSize;
            }
            ISystemMethods systemMethods = DependencyService.Get<ISystemMethods>();

            double titleExtraSize = this.BindingContext is IPopupViewModel && ( this.BindingContext as IPopupViewModel).TitleButtonVisible ? this.standardSize : 0;
            
            return ( int ) Math.Ceiling(systemMethods.MeasureStringHeight(this.Title, Theme.DefaultFontFamily, this.titleLabel.FontSize,
                           this.PopupWidth - titleExtraSize - this.titleLabel.Padding * 2- this.popupTitleBar.Padding.HorizontalThickness)) + 10;
        }

        private void doNothing(object sender, EventArgs e)
        {
        }

        private CustomLayout _popupTitleBar;
        protected PopupLabel titleLabel;
        protected IconButton eraserButton;
        protected IconButton searchButton;

        /// <summary>
        /// Builds the OK/Cancel bar bound to the view model's ButtonsMode and commands. The chained
        /// assignment also sets the page's own HeightRequest to ButtonSize + 2.
        /// </summary>
        private OkCancelBar createOkCancelButtons()
        {
            var popupButtons = new OkCancelBar()
            {
                HeightRequest = this.HeightRequest = ToolbarView.ButtonSize + 2,
                WidthRequest = this.PopupWidth - this.spacing * 2
            };
            popupButtons.SetBinding(OkCancelBar.ModeProperty, nameof(IPopupViewModel.ButtonsMode));
            popupButtons.OkButton.SetBinding(Button.CommandProperty, nameof(IPopupViewModel.OkButtonCommand));
            popupButtons.CancelButton.SetBinding(Button.CommandProperty, nameof(IPopupViewModel.CancelButtonCommand));
            popupButtons.SetBinding(IsVisibleProperty, nameof(IPopupViewModel.ButtonsMode), converter: this.ButtonsVisible);
            return popupButtons;
        }

        private StringToBoolClass stringToBool;

        private StringToBoolClass StringToBool
        {
            get
            {
                if (this.stringToBool == null)
                {
                    this.stringToBool = new StringToBoolClass();
                }

                return this.stringToBool;
            }
        }

        /// <summary>
        /// Builds the title bar holding the eraser button, search button and title label in that
        /// order; layoutTitle places them left to right in this order. The bar hides when Title is
        /// null or empty.
        /// </summary>
        private CustomLayout createPopupTitleBar()
        {

            this.titleLabel = createTitleLabel(Theme.PopupDialogTitleBackgroundColor, Theme.PopupTitleColor);

            var layout = new CustomLayout()
            {
                WidthRequest = this.PopupWidth,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Theme.PopupTitleColor,
                Padding = new Thickness(1, 1, 1, 0),
            };

            this.eraserButton = createTitleButton("TitleButtonIcon", "TitleButtonCommand", "TitleButtonVisible");
            layout.Children.Add(this.eraserButton);
            // The search button has no visibility binding; makeSearchVisible sets it from
            // SearchButtonIsVisible.
            this.searchButton = createTitleButton("SearchButtonIcon", "SearchButtonCommand", null);
            layout.Children.Add(this.searchButton);

            layout.Children.Add( this.titleLabel);

            layout.SetBinding(IsVisibleProperty, nameof(Title), converter: this.StringToBool);

            return layout;
        }
      
        protected abstract View createPopupContent();

        private PopupView.ButtonsVisibleConverter buttonsVisible;

        private ButtonsVisibleConverter ButtonsVisible
        {
            get
            {
                if (this.buttonsVisible == null)
                {
                    this.buttonsVisible = new ButtonsVisibleConverter();
                }

                return this.buttonsVisible;
            }
        }

        /// <summary>
        /// Shows exactly one of the title bar and the search view, and takes the search button's
        /// visibility from the view model.
        /// </summary>
        private void makeSearchVisible(bool searchVisible)
        {
            this.popupTitleBar.IsVisible = !searchVisible;
            this.searchView.IsVisible = searchVisible;
            this.searchButton.IsVisible = ( this.BindingContext as IPopupViewModel )?.SearchButtonIsVisible ?? false;
        }

        private void layoutTitle()
        {
            // Inset in units around each title item, the same on every platform.
            int padding = Device.RuntimePlatform == Device.Android ? 1 : 1;

            // Now layout the children in the optimum sizes. TitleLabel takes any remaining space. 
           
                if (( this.BindingContext as BaseViewModel )?.IsSearchVisible ?? false)
                {
                    // In search mode every search child is shown, the search view is put back at
                    // the top of the stack if missing, laid out at its width and given focus.
                    foreach (var v in this.searchView.Children)
                    {
                        v.IsVisible = true;
                    }

                    this.makeSearchVisible(true);
                    if (!this.mainContainer.Children.Contains(this.searchView))
                    {
                        this.mainContainer.Children.Insert(0, this.searchView);
                    }

                    this.searchView.LayoutSearchView(this.searchView.WidthRequest);
                    this.searchView.SearchEntryFocus();
                }
                else
                {
                    if (!this.mainContainer.Children.Contains(this.popupTitleBar))
                    {
                        this.mainContainer.Children.Add(this.popupTitleBar);
                    }

                    this.makeSearchVisible(false);

                    // The size comes from the first visible icon button; other visible buttons
                    // share that size, but only this one gets its icon resized.
                    var extraButton = this.popupTitleBar?.Children?.Where(v => v is IconButton && v.IsVisible ).FirstOrDefault() as IconButton;

                    // Example: bar height 40 and padding 1 give items 38 high; one visible button
                    // sits at x 1 with width 37, and the label starts at x 39 with width
                    // PopupWidth - 40.
                    var titleItemSize = this.popupTitleBar.HeightRequest - padding * 2;

                    var extraButtonSize = extraButton != null && extraButton.IsVisible ? titleItemSize : 0;

                    if (extraButtonSize > 0)
                    {
                        this.setIconSize(extraButton, extraButtonSize);
                    }

                    var currX = 0d;

                    // In this layout mode we must do this since only the titleLabel explicitly refers to its size. 
                    foreach ( var ch in this.popupTitleBar?.Children?.Where(ch => ch?.IsVisible ?? false))
                    {
                        // Buttons and label are placed left to right in child order, and the label
                        // gets all the remaining width.
                        if (ch is IconButton)
                        {
                            CustomLayout.SetLayoutBounds(ch, new Rectangle(padding + currX, padding, extraButtonSize - padding, extraButtonSize));

                            currX += extraButtonSize;
                        }
                        else
                        {
                            CustomLayout.SetLayoutBounds(ch, new Rectangle(padding + currX, padding, this.PopupWidth - currX - padding * 2, titleItemSize));
                        }

                    }
                }

        }


        private void setIconSize(IconButton icon, double size)
        {
            if (icon == null || size <= 0)
            {
                return;
            }

            icon.WidthRequest = size;
            icon.HeightRequest = size;
            // The icon glyph is 60 percent of the button; e.g. 38 gives 22.
            icon.IconSize = (int)(size * 0.6);
        }
        
        protected virtual bool canRemove
        {
            get { return true; }
        }

        /// <summary>
        /// Handler for taps on the full-screen backdrop; removal goes through
        /// App.INSTANCE.RemovePopup and is skipped when canRemove is false.
        /// </summary>
        private void tapGestureRecognizer(object sender, EventArgs e)
        {
            if (!this.canRemove)
            {
                return;
            }

            App.INSTANCE.RemovePopup(this);
        }

        public override void DisposeResources()
        {
            this.removePopupTapRecognizer.Tapped -= this.tapGestureRecognizer;
        }

        /// <summary>
        /// Big separators are 2 high in the popup colour, small ones 1 high in the separator
        /// colour, matching BigSeparatorHeight and SmallSeparatorHeight.
        /// </summary>
        protected View CreateSeparator(bool big)
        {
            Color backgroundColor = big ? Theme.PopupColor : Theme.PopupSeparatorColor;
            int height = big ? 2 : 1;
            BoxView sepertor = new BoxView()
            {
                WidthRequest = this.PopupWidth,
                HeightRequest = height,
                BackgroundColor = backgroundColor
            };
            return sepertor;
        }

        /// <summary>
        /// A PopupLabel with wrapping, centred text bound to Title; the centred alignment replaces
        /// the one set in the PopupLabel constructor.
        /// </summary>
        private PopupLabel createTitleLabel(Color background, Color textColor)
        {
            var titleLabel = new PopupLabel(textColor)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                BackgroundColor = background
            };
            titleLabel.SetBinding(Label.TextProperty, nameof(Title));

            return titleLabel;
        }

        /// <summary>
        /// Popup-wide container with the content background, for subclasses to build popupContent
        /// on.
        /// </summary>
        protected CustomLayout getBasicLayout()
        {
            var basicLayout = new CustomLayout()
            {
                WidthRequest = this.PopupWidth,
                BackgroundColor = Theme.PopupContentBackgroundColor,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Padding = 0
            };

            return basicLayout;
        }

        /// <summary>
        /// Sizes the parts, then picks the top-left corner from Position and stacks every visible
        /// child of mainContainer downward from it. It does nothing without content, without a
        /// binding context, or once the view model is disposed.
        /// </summary>
        protected virtual void allocatePopup()
        {
            if (this.popupContent == null)
            {
                Logger.AddMessageToLog("PopupView: Trying to allocate non existing popup");
                return;
            }

            if (this.BindingContext == null || this.BindingContext is BaseViewModel && ( this.BindingContext as BaseViewModel ).IsDisposed)
            {
                return;
            }

            this.setWidth();
            var totalHeight = this.getAndSetHeight();

            var systemMethods = DependencyService.Get<ISystemMethods>();
            var screenWidth = systemMethods.ScreenWidth;
            var screenHeight = systemMethods.ScreenHeight;
            // The defaults are horizontally centred and, vertically, TopLeftStartPoint below the
            // status bar; TopLeft and TopRight keep this vertical position.
            double startX = ( screenWidth - this.PopupWidth ) / 2;
            double startY = this.TopLeftStartPoint +
                            ToolbarView.StatusBarHeight;

            if (this.Position == PopupPosition.TopLeft)
            {
                startX = this.TopLeftStartPoint;
            }

            if (this.Position == PopupPosition.TopRight)
            {
                startX = screenWidth - this.PopupWidth - this.TopLeftStartPoint;
            }

            else if (this.Position == PopupPosition.Center)
            {
                // Vertically centred below the status bar; e.g. on Android with screen height 640
                // and total 300: (640 - 24 - 300) / 2 = 158.
                startY =( screenHeight - (Device.RuntimePlatform == Device.Android ? androidStatusBarHeight : ToolbarView.StatusBarHeight) - totalHeight) / 2;
            }

            else if (this.Position == PopupPosition.TopCenter)
            {
                // Same vertical centring as Center, with the horizontal position left centred.
                startY =( screenHeight - (Device.RuntimePlatform == Device.Android ? androidStatusBarHeight : ToolbarView.StatusBarHeight) - totalHeight) / 2;
            }

            else if (this.Position == PopupPosition.Custom)
            {
                // Custom placement uses the view model's StartCoordinates and pulls the popup back
                // on screen when it would overflow. Example: x 200, width 252, screen 360
                // overflows, so x becomes 360 - 252 - 10 = 98.
                if (this.BindingContext is PopupBaseViewModel popupvm)
                {
                    startX = popupvm.StartCoordinates.X;
                    if (startX + this.PopupWidth > screenWidth)
                    {
                        startX = screenWidth - this.PopupWidth - 10;
                    }

                    startY = popupvm.StartCoordinates.Y;
                    if (startY + totalHeight > screenHeight)
                    {
                        // On bottom overflow the popup moves up so it ends 10 plus two bar heights
                        // above the screen bottom.
                        double barHeight = ToolbarView.BarHeight * 2;
                        startY = screenHeight - totalHeight - 10 - barHeight;
                    }
                }
            }

            // Title layout runs before stacking because it may insert the search view or the title
            // bar into mainContainer.
            this.layoutTitle();

            foreach (var child in this.mainContainer.Children.Where(ch => ch?.IsVisible ?? false))
            {
                // This is used to show shadow at the bottom of the popup.
                if (child is OkCancelBar)
                {
                    // The button bar is moved up by 0.1 so it slightly overlaps the part above it.
                    startY -= 0.1;
                }

                CustomLayout.SetLayoutBounds(child, 
                    new Rectangle(startX, startY, child.WidthRequest, child.HeightRequest));
                startY += child.HeightRequest;
            }
        }

        protected abstract int getSpacing();
        protected int spacing => this.getSpacing();

        /// <summary>
        /// Fraction of the screen used for the popup width: 0.4 on UWP screens wider than 600, 0.7
        /// otherwise.
        /// </summary>
        protected virtual double widthScale
        {
            get
            {
                if (Device.RuntimePlatform == "UWP" && DependencyService.Get<ISystemMethods>().ScreenWidth > 600)
                {
                    return .4;
                }

                return .7;
            }
        }

        protected virtual double heightScale
        {
            get { return .8; }
        }

        protected double screenHeight
        {
            get { return DependencyService.Get<ISystemMethods>().ScreenHeight; }
        }

        protected double screenWidth { get; set; }

        /// <summary>
        /// screenWidth is measured lazily as the smaller screen side, so the width does not change
        /// when the sides swap; e.g. 360 by 640 gives 0.7 * 360 = 252.
        /// </summary>
        public virtual double PopupWidth
        {
            get
            {
                if (this.screenWidth <= 0)
                {
                    var systemMethods = DependencyService.Get<ISystemMethods>();
                    // On Android the screen width handling is inverted in the Xamarin system. We therefore use the min in order to emulate behavior on ios.
                    this.screenWidth = Math.Min(systemMethods.ScreenWidth, systemMethods.ScreenHeight);
                }

                return this.widthScale * this.screenWidth;
            }
        }

        /// <summary>
        /// Maximum total height, 0.8 of the screen height by default.
        /// </summary>
        protected virtual double popupHeight
        {
            get { return this.heightScale * this.screenHeight; }
        }

        protected OkCancelBar popupButtons { get; set; }

        // prevPopupHeight is used in case we are in a search dialog box in which we enter a search string.
        protected double prevPopupHeight = -1;
        /// <summary>
        /// Subclasses return true to keep the previous height while search is visible.
        /// </summary>
        protected virtual bool dontRecalculateHeight
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The main container is built first, which calls the subclass's createPopupContent, and
        /// then becomes Content. The backdrop tap closes the popup except for PopupDatetimeView on
        /// UWP, where the recognizer is added without a handler. Title and Position are bound to
        /// the view model.
        /// </summary>
        protected PopupView()
        {
            
            this.HasToolbar = false;

            this.removePopupTapRecognizer = new TapGestureRecognizer();
            this.mainContainer = this.createMainContainer();

            this.Content = this.mainContainer;

            if(!( Device.RuntimePlatform == "UWP" && this is PopupDatetimeView ))
            this.removePopupTapRecognizer.Tapped += this.tapGestureRecognizer;
            this.Content.GestureRecognizers.Add(this.removePopupTapRecognizer);

            this.SetBinding(TitleProperty, nameof(Title));
            this.SetBinding(PositionProperty, nameof(Position));
        }

        /// <summary>
        /// Creates a square title button of standardSize; each binding is set only when its name is
        /// given.
        /// </summary>
        protected virtual IconButton createTitleButton(string iconBindingName, string commandBindingName, string visibleBindingName)
        {
            var titleButton = new IconButton()
            {
                WidthRequest = this.standardSize,
                HeightRequest = this.standardSize,
                IconSize = (int)(this.standardSize * 0.6),
                BackgroundColor = Theme.PopupDialogTitleBackgroundColor,
                CornerRadius = 0,
                TintColor = Theme.IconButtonDefaultTintColor,
                PressedBackgroundColor = Theme.IconButtonDefaultPressedBackgroundColor
            };
            if (!string.IsNullOrEmpty(iconBindingName))
            {
                titleButton.SetBinding(IconButton.IconNameProperty, iconBindingName);
            }

            if (!string.IsNullOrEmpty(commandBindingName))
            {
                titleButton.SetBinding(Button.CommandProperty, commandBindingName);
            }

            if (!string.IsNullOrEmpty(visibleBindingName))
            {
                titleButton.SetBinding(IsVisibleProperty, visibleBindingName);
            }

            return titleButton;
        }

        /// <summary>
        /// Builds the screen-sized backdrop whose child order (title bar, search view, content,
        /// buttons) is the top-to-bottom order in which allocatePopup stacks them. The search view
        /// is left out for ManualButtonsPopupDialogView on UWP; layoutTitle adds it at the top if
        /// search is shown later.
        /// </summary>
        private CustomLayout createMainContainer()
        {
            var systemMethods = DependencyService.Get<ISystemMethods>();
            CustomLayout mainLayout = new CustomLayout()
            {
                WidthRequest = systemMethods.ScreenWidth,
                HeightRequest = systemMethods.ScreenHeight,
                BackgroundColor = Theme.PopupBackgroundColor,
                Padding = 0.0
            };

            this.popupContent = this.createPopupContent();

            mainLayout.Children.Add(this.popupTitleBar);
            if (!( this is ManualButtonsPopupDialogView && Device.RuntimePlatform == Device.UWP ))
            {
                mainLayout.Children.Add(this.searchView);
            }

            mainLayout.Children.Add(popupContent);
            this.popupButtons = this.createOkCancelButtons();
            mainLayout.Children.Add(this.popupButtons);
            return mainLayout;
        }
    }
}
