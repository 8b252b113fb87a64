/*
 * Builds a login page whose controls are bound to a LoginViewModel: a phone entry with an OK
 * button, verification buttons for SMS, email and (on Android 5.0 or later) Google, a message
 * label, and back and retry buttons. The constructor creates and binds every control, and all of
 * them sit in a single AbsoluteLayout. Their positions are set in code by layout, which runs on
 * each size allocation and again whenever the message text changes. Control goes from the entry's
 * Completed event or a button press straight to the bound view model commands.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using PriraLix.MobileErp.Models;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriraLix.MobileErp
{
    /// <summary>
    /// Positions are not taken from the layout engine; layout sets each child's bounds by hand, top
    /// to bottom, with a running y offset.
    /// </summary>
    public class LoginView : ContentPage
    {
        /// <summary>
        /// Threshold in physical pixels: screenHeightSmall4Logo compares ScreenHeight times Density
        /// against it, so 640 × 1.5 = 960 counts as small and hides the logo.
        /// </summary>
        private const int minHeightToHideLogo = 960;
        /// <summary>
        /// A single static instance serves every inverted visibility binding on the page.
        /// </summary>
        private static BoolNotConverter boolNotConverter = new BoolNotConverter();
        private AbsoluteLayout mainLayout;
        private View logoImage { get; set; }
        private LoginEntry phoneEntry { get; set; }
        private IconButton okButton { get; set; }
        private RoundedButton smsButton { get; set; }
        private RoundedButton emailButton { get; set; }
        private RoundedButton googleButton { get; set; }
        private ListCellLabel msgLabel { get; set; }
        private Button backButton { get; set; }
        private Button retryButton { get; set; }
        /// <summary>
        /// Taken off the toolbar height for rounded buttons; twice this value is the gap between
        /// entry and OK button.
        /// </summary>
        private const int okButtonPadding = 2;


        public LoginView()
        {
            HasToolbar = false;
            mainLayout = new AbsoluteLayout();
            // Set before the SVG logo is created so XamSvg loads its resources from this assembly.
            XamSvg.Shared.Config.ResourceAssembly = typeof(LoginView).GetTypeInfo().Assembly;
            if (Device.RuntimePlatform == "Android")
            {
                logoImage = new XamSvg.XamForms.SvgImage { Svg = "string:" + Logo.LogoSvg };
            }
            else
            {
                logoImage = new LogoLabel();
                if (Device.RuntimePlatform == "UWP")
                {
                    (logoImage as Image).Source = "logo.png";
                }
            }
            msgLabel = new ListCellLabel
            {
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap,
            };
            msgLabel.SetBinding(Label.TextProperty, nameof(LoginViewModel.Message));
            msgLabel.SetBinding(Label.TextColorProperty, nameof(LoginViewModel.HasError), converter: new ErrorColorConverter());
            // A text change changes the label's measured height, so this handler triggers a forced
            // relayout.
            msgLabel.PropertyChanged += msgLabel_PropertyChanged;
            phoneEntry = new LoginEntry { BackgroundColor = Theme.DefaultBgColor };
            if (Device.RuntimePlatform == "UWP")
            {
                phoneEntry.TextColor = Color.Black;
            }
            phoneEntry.Completed += entryCompleted;
            phoneEntry.SetBinding(Entry.PlaceholderProperty, nameof(LoginViewModel.Hint));
            phoneEntry.SetBinding(Entry.TextProperty, nameof(LoginViewModel.PhoneNumber));
            phoneEntry.SetBinding(InputView.KeyboardProperty, nameof(LoginViewModel.KeyboardType));
            // The entry and OK button are hidden while AccountsMode is true; account buttons are
            // shown only in that mode.
            phoneEntry.SetBinding(VisualElement.IsVisibleProperty, nameof(LoginViewModel.AccountsMode), converter: boolNotConverter);
            phoneEntry.Focus();
            okButton = createPhoneButton();
            okButton.SetBinding(Button.CommandProperty, nameof(LoginViewModel.BtnCommand));
            okButton.SetBinding(VisualElement.IsVisibleProperty, nameof(LoginViewModel.AccountsMode), converter: boolNotConverter);
            smsButton = CreateVerificationButton("vphone", nameof(LoginViewModel.SmsTitle), nameof(LoginViewModel.ShowAuthenticateButtons), nameof(LoginViewModel.SmsCommand));
            emailButton = CreateVerificationButton("vemail", nameof(LoginViewModel.EmailTitle), nameof(LoginViewModel.ShowAuthenticateButtons), nameof(LoginViewModel.EmailCommand));
            // Must run after createPhoneButton, because createButton copies
            // okButton.BackgroundColor.
            createButtonButtons();
            mainLayout.Children.Add(logoImage);
            mainLayout.Children.Add(phoneEntry);
            mainLayout.Children.Add(okButton);
            mainLayout.Children.Add(smsButton);
            mainLayout.Children.Add(emailButton);
            mainLayout.Children.Add(msgLabel);
            mainLayout.Children.Add(backButton);
            mainLayout.Children.Add(retryButton);
            // The Google button exists only on Android when CheckOSVersion(5,0) passes; otherwise
            // googleButton stays null and layout skips its row.
            if (Device.RuntimePlatform == "Android" && DependencyService.Get<ISystemMethods>().CheckOSVersion(5,0))
            {
                googleButton = CreateVerificationButton("vgoogle", nameof(LoginViewModel.GoogleTitle), nameof(LoginViewModel.ShowAuthenticateButtons), nameof(LoginViewModel.GoogleCommand));
                mainLayout.Children.Add(googleButton);
            }
            // RGB 66, 165, 236 scaled to the 0..1 range that Color expects.
            BackgroundColor = new Color(66 / 255.0, 165 / 255.0, 236 / 255.0);
            ChildView = mainLayout;
        }


        private IconButton createPhoneButton()
        {
            var result = new IconButton
            {
                Text = "login_ok_btn".translateDictKey(),
                BackgroundColor = Color.Transparent,
                IconSize = 0,
                TextColor = Color.White,
                CornerRadius = 0,
                BorderWidth = 2,
                BorderColor = Color.White,
                FontFamily = Theme.DefaultFontFamily
            };
            result.SetBinding(Button.CommandProperty, nameof(LoginViewModel.BtnCommand));
            result.SetBinding(VisualElement.IsVisibleProperty, nameof(LoginViewModel.AccountsMode), converter: boolNotConverter);
            return result;
        }


        /// <summary>
        /// With notvisible set, the visibility binding is inverted through boolNotConverter; every
        /// call shown here uses the default false, so these buttons show when
        /// ShowAuthenticateButtons is true.
        /// </summary>
        private RoundedButton CreateVerificationButton(string iconname, string textPropertyName, string visiblePropertyName, string cmdPropertyName, bool notvisible = false)
        {
            var button = createRoundedButton(iconname);
            button.CanBeFavorites = false;
            button.SetBinding(Button.TextProperty, textPropertyName);
            if (notvisible)
            {
                button.SetBinding(VisualElement.IsVisibleProperty, visiblePropertyName, converter: boolNotConverter);
            }
            else
            {
                button.SetBinding(VisualElement.IsVisibleProperty, visiblePropertyName);
            }
            button.SetBinding(Button.CommandProperty, cmdPropertyName);
            return button;
        }

        /// <summary>
        /// Text and CommandParameter bind to the fixed email string as their source, so
        /// AccountCommand receives the address of the button pressed.
        /// </summary>
        private RoundedButton CreateAccountButton(string email)
        {
            var button = createRoundedButton("vgoogle");
            button.SetBinding(Button.TextProperty, new Binding() { Source = email });
            button.SetBinding(Button.CommandParameterProperty, new Binding() { Source = email });
            button.SetBinding(VisualElement.IsVisibleProperty, nameof(LoginViewModel.AccountsMode));
            button.SetBinding(Button.CommandProperty, nameof(LoginViewModel.AccountCommand));
            return button;
        }


        /// <summary>
        /// On UWP the entry is focused again each time the page appears; the constructor's Focus
        /// call happens before the page is shown.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (Device.RuntimePlatform == "UWP")
            {
                phoneEntry.Focus();
            }
        }


        /// <summary>
        /// Height is the toolbar bar height minus okButtonPadding. With a bar height of 50, the
        /// button is 48 high, the icon 21 (0.45 × 48, truncated) and the font 16 × FontRatio.
        /// </summary>
        private RoundedButton createRoundedButton(string iconname)
        {
            var iconButtonHeight = ToolbarView.BarHeight - okButtonPadding;
            var result = new RoundedButton
            {
                TintColor = "42a5ec",
                TextColor = Color.Gray,
                PressedBackgroundColor = Theme.IconButtonDefaultPressedBackgroundColor,
                BackgroundColor = Color.White,
                IconName = iconname,
                IconPosition = IconPosition.End,
                HeightRequest = iconButtonHeight,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IconSize = (int)(0.45 * iconButtonHeight),
                FontSize = (iconButtonHeight) / 3 * ToolbarView.FontRatio,
                MinimumHeightRequest = iconButtonHeight,
            };
            // Off Android the width is fixed to the screen width minus both side paddings; on
            // Android the button fills its space and a 20-unit horizontal margin is applied
            // instead.
            if (Device.RuntimePlatform != "Android")
            {
                result.WidthRequest = DependencyService.Get<ISystemMethods>().ScreenWidth - (side_padding * 2);
            }
            else
            {
                result.Margin = new Thickness(20, 0, 20, 0);
            }
            return result;
        }


        private void createButtonButtons()
        {
            backButton = createButton();
            retryButton = createButton();
            setButtonsBindings();
        }

        private void setButtonsBindings()
        {
            retryButton.SetBinding(Button.TextProperty, nameof(LoginViewModel.RetryBtnText));
            backButton.SetBinding(Button.TextProperty, nameof(LoginViewModel.BackBtnText));
            // Retry is visible once SmsSent is true, and back while MayBack is true.
            retryButton.SetBinding(VisualElement.IsVisibleProperty, nameof(LoginViewModel.SmsSent));
            backButton.SetBinding(VisualElement.IsVisibleProperty, nameof(LoginViewModel.MayBack));
            retryButton.SetBinding(Button.CommandProperty, nameof(LoginViewModel.RetryCommand));
            backButton.SetBinding(Button.CommandProperty, nameof(LoginViewModel.BackCommand));
        }

        private Button createButton()
        {
            return new Button
            {
                TextColor = Color.White,
                BackgroundColor = okButton.BackgroundColor,
                FontFamily = Theme.DefaultFontFamily
            };
        }


        /// <summary>
        /// Reuses the last allocated size with force set, because the size is unchanged and layout
        /// would otherwise return early.
        /// </summary>
        private void msgLabel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(Label.TextProperty.PropertyName))
            {
                layout(prev_width, prev_height, true);
                if (Device.RuntimePlatform == "UWP")
                {
                    phoneEntry.Focus();
                }
            }
        }


        /// <summary>
        /// Detaches the entry's Completed handler so a disposed page no longer runs the OK command.
        /// </summary>
        public override void DisposeResources()
        {
            if (phoneEntry != null)
            {
                phoneEntry.Completed -= entryCompleted;
            }
        }

        /// <summary>
        /// Pressing return in the entry acts like tapping OK, but only when the bound command
        /// exists and CanExecute(null) allows it.
        /// </summary>
        private void entryCompleted(object sender, System.EventArgs e)
        {
            if (okButton.Command != null && okButton.Command.CanExecute(null))
            {
                okButton.Command.Execute(null);
            }
        }

        /// <summary>
        /// These are static, so the remembered size is shared by every LoginView instance.
        /// </summary>
        private static double prev_width;
        private static double prev_height;
        private const double side_padding = 15.0;
        private const int heightPadding = 20;

        /// <summary>
        /// The children are positioned before base.OnSizeAllocated runs.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            layout(width, height);
            base.OnSizeAllocated(width, height);
        }

        /// <summary>
        /// Skips the work when the truncated width and height match the last size, unless force is
        /// set. The size is not stored while BindingContext is null, so the first call after
        /// binding still runs.
        /// </summary>
        private void layout(double width, double height, bool force = false)
        {
            if ((int)height == (int)prev_height && (int)width == (int)prev_width && !force)
                return;

            if (BindingContext == null)
                return;

            prev_width = width;
            prev_height = height;

            // The size is stored before this check, so a zero or negative size is remembered and a
            // later call with the same size is skipped unless forced.
            if (width <= 0 || height <= 0)
                return;
            // For a 720 × 1280 page off UWP the logo is 0.65 × 720 = 468 wide and 468 / 264.57 ×
            // 207.88 ≈ 367.7 high; on UWP it is 0.3 × 720 = 216 wide and 108 high.
            var root_width = (Device.RuntimePlatform == "UWP" ? 0.3 : 0.65) * Math.Min(width, height);
            var root_height = Device.RuntimePlatform == "UWP" ? root_width / 2 : root_width / 264.57 * 207.88;
            logoImage.WidthRequest = root_width;
            logoImage.HeightRequest = root_height;
            if (logoImage is IconButton)
            {
                (logoImage as IconButton).IconSize = (int)(0.65 * root_height);
            }
            // A row is a twelfth of the longer side, capped at the toolbar bar height: 1280 / 12 ≈
            // 106.7, used only if the bar is taller than that.
            double rowHeight = Math.Max(width, height) / 12;
            if (rowHeight > ToolbarView.BarHeight)
                rowHeight = ToolbarView.BarHeight;

            var fontSize = rowHeight * 0.4 * ToolbarView.FontRatio;
            msgLabel.FontSize = fontSize;
            phoneEntry.FontSize = (int)fontSize;
            okButton.FontSize = fontSize;
            okButton.HeightRequest = rowHeight;
            okButton.WidthRequest = floatButtonMult * rowHeight;
            // The entry takes what is left of the padded width after the OK button: 720 − 30 = 690
            // minus the button width.
            var rect_width = width - side_padding * 2;
            var entry_width = rect_width - okButton.WidthRequest;
            var y = side_padding + ToolbarView.StatusBarHeight;
            // The logo is placed only in portrait on a screen that is not small, or always on UWP;
            // otherwise it gets empty bounds and the content starts just below the status bar.
            if ((width < height && !screenHeightSmall4Logo()) || Device.RuntimePlatform == "UWP")
            {
                AbsoluteLayout.SetLayoutBounds(logoImage, new Rectangle((width - root_width) / 2, y, root_width, root_height));
                y += root_height + side_padding;
            }
            else
            {
                AbsoluteLayout.SetLayoutBounds(logoImage, new Rectangle(0, 0, 0, 0));
            }
            var sys = DependencyService.Get<ISystemMethods>();
            // The label height is the measured wrapped text height plus one padding and a third of
            // the font size, so longer messages push every row below it down.
            var res_height = sys.MeasureStringHeight(msgLabel.Text, msgLabel.FontFamily, msgLabel.FontSize, rect_width) + side_padding + fontSize / 3;
            AbsoluteLayout.SetLayoutBounds(msgLabel, new Rectangle(side_padding, y, rect_width, res_height));
            y += res_height + side_padding;
            // In right-to-left mode the OK button sits on the left and the entry follows it after
            // a 4-unit gap; otherwise the entry comes first and the OK button sits 4 units to its
            // right.
            if (Translate.RTL)
            {
                AbsoluteLayout.SetLayoutBounds(okButton, new Rectangle(side_padding, y, okButton.WidthRequest, okButton.HeightRequest));
                AbsoluteLayout.SetLayoutBounds(phoneEntry, new Rectangle(side_padding + okButton.WidthRequest + 4, y, entry_width, rowHeight));
            }
            else
            {
                AbsoluteLayout.SetLayoutBounds(phoneEntry, new Rectangle(side_padding, y, entry_width, rowHeight));
                AbsoluteLayout.SetLayoutBounds(okButton, new Rectangle(side_padding + entry_width + 2 * okButtonPadding, y, okButton.WidthRequest, okButton.HeightRequest));
            }
            if (Device.RuntimePlatform == "UWP")
            {
                emailButton.WidthRequest = smsButton.WidthRequest = rect_width;
            }
            // Each verification button takes one row, with heightPadding between rows.
            y += rowHeight + heightPadding;
            AbsoluteLayout.SetLayoutBounds(smsButton, new Rectangle(side_padding, y, rect_width, rowHeight));
            y += rowHeight + heightPadding;
            AbsoluteLayout.SetLayoutBounds(emailButton, new Rectangle(side_padding, y, rect_width, rowHeight));
            if (googleButton != null )
            {
                y += rowHeight + heightPadding;
                AbsoluteLayout.SetLayoutBounds(googleButton, new Rectangle(side_padding, y, rect_width, rowHeight));
            }
            backButton.FontSize = fontSize;
            retryButton.FontSize = fontSize;
            var txtWidth = sys.MeasureString(backButton.Text, backButton.FontFamily, backButton.FontSize);
            // If the text measure gives infinity, a width of eight times the font size is used
            // instead.
            if (double.IsInfinity(txtWidth))
            {
                txtWidth = 8 * fontSize;
            }
            var txtWidth2 = sys.MeasureString(retryButton.Text, retryButton.FontFamily, retryButton.FontSize);
            if (double.IsInfinity(txtWidth2))
            {
                txtWidth2 = 8 * fontSize;
            }
            // Both bottom buttons share a width: the wider caption plus four font sizes of
            // padding, centred horizontally.
            var butWidth = fontSize * 4 + Math.Max(txtWidth, txtWidth2);
            // The back button's top sits 2.2 rows, two side paddings and the status bar height
            // above the bottom. Retry is placed one row lower, so its bottom edge ends 0.2 rows
            // plus those paddings and the status bar above the page bottom.
            var yBacks = height - side_padding - rowHeight - side_padding - rowHeight * 1.2 - ToolbarView.StatusBarHeight;
            AbsoluteLayout.SetLayoutBounds(backButton, new Rectangle((width - butWidth) / 2, yBacks, butWidth, rowHeight));
            AbsoluteLayout.SetLayoutBounds(retryButton, new Rectangle((width - butWidth) / 2, yBacks + rowHeight, butWidth, rowHeight));
        }

        private bool enlargeIcons()
        {
            return Device.Idiom == TargetIdiom.Tablet || screenHeightSmall4Logo();
        }

        /// <summary>
        /// The screen size comes from the platform ISystemMethods service, not from the page's
        /// allocated size.
        /// </summary>
        private bool screenHeightSmall4Logo()
        {
            var ss = DependencyService.Get<ISystemMethods>();
            return ss.ScreenHeight * ss.Density <= minHeightToHideLogo;
        }
    }
}
