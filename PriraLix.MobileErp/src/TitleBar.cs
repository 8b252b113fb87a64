/*
 * Builds a toolbar title strip that positions a title label, an optional edit-menu button and an
 * optional row of page-icon buttons by absolute bounds across the device screen width. The
 * constructor creates the children and binds them to the view model, and sizes come from
 * ToolbarView constants until SetManualSize rescales them. RelayoutView runs when the title text
 * changes or the laid-out size changes: setTitleSize first computes the label's width and height
 * and the bar's HeightRequest, then setLayout places each child using those values. A null
 * BindingContext detaches the text handler and disposes the icon stack.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class TitleBar : CustomLayout
    {
        /// <summary>
        /// Inset around the title: FontSize / 4 with icons or FontSize / 8 without, so a font size
        /// of 16 gives 4 or 2.
        /// </summary>
        protected double padding { get; set; }
        protected TitlebarLabel titleLabel { get; set; }
        /// <summary>
        /// Given real bounds only while the view model reports EditTitleMenuAvaliable; otherwise
        /// setLayout gives it a zero rectangle.
        /// </summary>
        private IconButton editModeMenu { get; set; }
        /// <summary>
        /// Stays null when the bar is built without icons, so every use checks for null first.
        /// </summary>
        private ItemStack iconStack { get; set; }
        

        public TitleBar(bool hasIcons = true, bool hasDotsCommand = false)
        {
            iconSize = ToolbarView.ButtonSize;
            buttonIconSize = ToolbarView.ButtonIconSize;
            padding = ToolbarView.FontSize / (hasIcons ? 4 : 8);

            titleLabel = new TitlebarLabel
            {
                HorizontalOptions = Translate.RTL ? LayoutOptions.EndAndExpand : LayoutOptions.Start,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Theme.ToolbarTitleColor,
                FontFamily = Theme.DefaultFontFamily,
                FontSize = ToolbarView.FontSize
            };

            editModeMenu = new IconButton
            {
                TintColor = Theme.IconButtonDefaultTintColor,
                BackgroundColor = Color.Transparent,
                BorderWidth = 0,
                IconName = "dots",
                IconSize = buttonIconSize,
                WidthRequest = iconSize,
                HeightRequest = iconSize
            };
            
            if (hasDotsCommand)
            {
                // Without hasDotsCommand the button is created and added, but it has no command
                // bound.
                editModeMenu.SetBinding(Button.CommandProperty, nameof(PageViewModel.TitleDotsCommand));
            }

            // Alignment comes from the same Title property through a converter; on iOS
            // TextFromRight reads this alignment to choose the side.
            titleLabel.SetBinding(Label.HorizontalTextAlignmentProperty, nameof(PageViewModel.Title), BindingMode.Default, new MessageAlignmentConverter());
            titleLabel.SetBinding(Label.TextProperty, nameof(PageViewModel.Title));
            // Label size depends on the measured text, so each text change reruns layout; the
            // handler is removed once the binding context becomes null.
            titleLabel.PropertyChanged += titleLabel_PropertyChanged;
            
            if (hasIcons)
            {
                iconStack = new ItemStack()
                {
                    HorizontalOptions = Translate.RTL ? LayoutOptions.Start : LayoutOptions.EndAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 0,
                    Padding = 0,
                    ItemTemplate = new DataTemplate(() =>
                    {
                        // The template creates one button per page icon, taking its icon name from
                        // DisplayText and its tooltip from Title.
                        var iconBtn = new IconButton
                        {
                            TintColor = Theme.PageWrnIconColorStr,
                            BackgroundColor = Color.Transparent,
                            BorderWidth = 0,
                            IconSize = buttonIconSize,
                            WidthRequest = iconSize,
                            HeightRequest = iconSize
                        };

                        iconBtn.SetBinding(IconButton.IconNameProperty, nameof(IToolbarItem.DisplayText));
                        iconBtn.SetBinding(IconButton.ToolTipProperty, nameof(IToolbarItem.Title));

                        return iconBtn;
                    })
                };
            }
            else
            {
                // With no icons, iconSize of zero puts the edit menu at the full screen width and
                // lets the label height drop below a button size; editModeMenu keeps the width it
                // was given earlier.
                iconSize = 0;
            }

            Children.Add(editModeMenu);
            Children.Add(titleLabel);

            if (hasIcons)
            {
                Children.Add(iconStack);
            }

            GestureRecognizers.Add(ToolbarView.CreateErrorTouchGesture(this));
        }

        /// <summary>
        /// Size of each icon slot and the minimum label height; SetManualSize replaces it with 80%
        /// of the manual size.
        /// </summary>
        private double iconSize;
        private int buttonIconSize;

        private void titleLabel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(Label.TextProperty.PropertyName))
            {
                RelayoutView();
            }
        }

        protected override void OnBindingContextChanged()
        {
            // Runs before the null check, so a null context also sets the stack's context to null
            // before the stack is disposed.
            resetIconStackBinding();

            if (BindingContext == null)
            {
                titleLabel.PropertyChanged -= titleLabel_PropertyChanged;

                if (iconStack != null)
                {
                    iconStack.DisposeItemStack();
                }

                return;
            }

            // The base handler is only reached for a non-null context.
            base.OnBindingContextChanged();
        }
        
        internal bool resetIconStackBinding()
        {
            var iconsChanged = false;
            
            if (iconStack != null)
            {
                var stackItems = (BindingContext as BaseViewModel)?.PageIcons;

                // Compares references, so it returns true only when a different PageIcons object,
                // or null, is assigned.
                if (iconStack.BindingContext != stackItems)
                {
                    iconStack.BindingContext = stackItems;
                    iconsChanged = true;
                }
            }

            return iconsChanged;
        }

        protected double prevWidth { get; set; }
        protected double prevHeight { get; set; }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            // An exact repeat of the last size skips the whole pass, including RelayoutView.
            if (prevWidth == width && prevHeight == height)
            {
                return;
            }

            prevWidth = width;
            prevHeight = height;

            RelayoutView();
            base.LayoutChildren(x, y, width, height);
        }

        public void ForceToLayoutView()
        {
            var tmp = prevWidth;
            // Clearing the cached width makes the next LayoutChildren run in full, unless the
            // cached width was already 0 and the height is unchanged.
            prevWidth = 0;

            if (iconStack != null)
            {
                // Reassigns the icon context even when it is the same object, unlike
                // resetIconStackBinding.
                iconStack.BindingContext = (BindingContext as BaseViewModel)?.PageIcons;
            }

            LayoutChildren(0, 0, tmp, prevHeight);
        }

        public void RelayoutView()
        {
            // With no view model the current sizes and bounds stay as they are.
            if (BindingContext == null)
            {
                return;
            }

            // setLayout reads the WidthRequest and HeightRequest values that setTitleSize writes,
            // so this order is required.
            setTitleSize();
            setLayout();
        }

        protected bool TextFromRight
        {
            get
            {
                // On iOS the side follows the label's bound alignment; on other platforms it
                // follows the global RTL setting.
                if (titleLabel != null
                    && Device.RuntimePlatform == Device.iOS)
                {
                    return titleLabel.HorizontalTextAlignment == TextAlignment.End;
                }

                return Translate.RTL;
            }
        }

        public double TitleSize
        {
            get
            {
                return titleLabel?.FontSize ?? 0;
            }
        }

        protected virtual void setLayout(bool hasIcons = true)
        {
            var messageService = DependencyService.Get<ISystemMethods>();
            var rtl = TextFromRight;
            var hasEditMenu = BindingContext is PageViewModel && (BindingContext as PageViewModel).EditTitleMenuAvaliable;
            // Right-edge slot for the edit menu; a screen width of 400 and iconSize of 40 give x
            // 360, and a bar height of 56 gives y (56 - 40) / 2 = 8.
            var x = messageService.ScreenWidth - iconSize;
            var y = HeightRequest > iconSize ? (HeightRequest - iconSize) / 2 : 0;   //center
            
            if (Device.RuntimePlatform == Device.UWP)
            {
                // Only UWP toggles visibility; other platforms rely on the zero rectangle to hide
                // the button.
                editModeMenu.IsVisible = hasEditMenu;
            }
            
            SetLayoutBounds(editModeMenu, new Rectangle(
                hasEditMenu ? x : 0,
                hasEditMenu ? y : 0,
                hasEditMenu ? editModeMenu.WidthRequest : 0,
                hasEditMenu ? editModeMenu.HeightRequest : 0));

            // In RTL the label ends just left of the padding and the edit menu: 400 - 300 - 4 - 40
            // = 56; otherwise it starts at the padding.
            x = rtl ? messageService.ScreenWidth - titleLabel.WidthRequest - padding - (hasEditMenu ? editModeMenu.WidthRequest : 0) : padding;
            var titleY = titleLabel.HeightRequest < HeightRequest ? (HeightRequest - titleLabel.HeightRequest) / 2 : 0;   //center
            
            SetLayoutBounds(titleLabel, new Rectangle(
                x,
                titleY,
                titleLabel.WidthRequest,
                titleLabel.HeightRequest));

            if (hasIcons && iconStack != null)
            {
                // In RTL the icons sit at the left edge; otherwise they follow the label. The
                // width is ItemsCount slots of iconSize.
                x = rtl ? 0 : titleLabel.WidthRequest + padding;

                SetLayoutBounds(iconStack, new Rectangle(
                    x,
                    y,
                    (iconStack.ItemsCount * iconSize),
                    iconSize));
            }
        }
        
        protected virtual void setTitleSize()
        {
            var bindedView = BindingContext as BaseViewModel;
            var messageService = DependencyService.Get<ISystemMethods>();
            var editMenuWidth = BindingContext is PageViewModel && (BindingContext as PageViewModel).EditTitleMenuAvaliable ? editModeMenu.WidthRequest : 0;
            // Width left for the title: with a screen width of 400, two icons of 40, an edit menu
            // of 40 and padding of 4, 400 - 80 - 40 - 8 gives 272.
            var titleWidth = messageService.ScreenWidth
                - ((bindedView?.PageIcons != null) ? bindedView.PageIcons.Count * iconSize : 0D)
                - editMenuWidth
                - (2 * padding);
            var title = titleLabel.Text;
            // Counts explicit lines, ignoring a newline after the last one, so "a\nb\n" and "a\nb"
            // both give 2, and a title with no newline gives 1 even when it wraps.
            var linesCount = !string.IsNullOrEmpty(title) ? title.TrimEnd('\n').Count(c => c == '\n') + 1 : 0;
            // Height of the text as wrapped at the computed title width.
            var txtSize = messageService.MeasureFormattedStringHeight(title, Theme.DefaultFontFamily, titleLabel.FontSize, titleWidth);

            if ((this is LinesCountBar) &&
                title?.Contains('\n') == true)
            {
                var lineCnt = messageService.MeasureStringGetLineCount(title, Theme.DefaultFontFamily, titleLabel.FontSize, titleWidth);

                // For a LinesCountBar with explicit breaks, the height is rescaled from the
                // measured wrapped lines to the explicit line count. Measured 60 over 3 wrapped
                // lines with 2 explicit lines gives 40.
                txtSize = (txtSize / lineCnt) * linesCount;
            }

            // Clamped up to iconSize so a short or empty title still gives a bar as tall as one
            // icon.
            txtSize = txtSize >= iconSize ? txtSize : iconSize;

            // Values are assigned only when they change, which avoids needless property-change and
            // layout notifications.
            if (titleLabel.WidthRequest != titleWidth)
            {
                titleLabel.WidthRequest = titleWidth;
            }

            if (titleLabel.HeightRequest != txtSize)
            {
                titleLabel.HeightRequest = txtSize;
            }

            // Bar height adds padding above and below, so a text height of 40 with padding 4 gives
            // 48.
            var titleBarSize = txtSize + (2 * padding);

            if (HeightRequest != titleBarSize)
            {
                HeightRequest = titleBarSize;
            }
        }

        internal void SetManualSize(double size)
        {
            // Zero or negative sizes are ignored and leave every size unchanged.
            if (size <= 0)
            {
                return;
            }

            HeightRequest = size;

            var txtSize = size * ToolbarView.FontRatio;
            var hasIcons = iconStack != null;

            // Padding is recomputed from the ToolbarView font size, not from the manual size.
            padding = ToolbarView.FontSize / (hasIcons ? 4 : 8);
            titleLabel.FontSize = txtSize; 

            // A size of 50 gives icon slots of 40 and a button icon size of 50. Only the edit
            // menu's height is updated here, so its width and any icon buttons already created
            // keep their earlier sizes.
            iconSize = size * 0.8;
            buttonIconSize = (int)size;
            editModeMenu.HeightRequest = iconSize;
        }
    }
}
