/*
 * Builds a square icon button for the toolbar. The constructor takes its size and icon size from
 * values shared through ToolbarView, picks a background by platform, centers the button, and
 * applies the default bindings unless told not to. The tint is bound to MenuItemIcon on the
 * binding context. A nested one-way converter turns that icon name into a theme color string, so
 * swapping the icon name also recolors the button.
 */
using System;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    /// <summary>
    /// A Toolbar button with a set width and height
    /// </summary>
    public class ToolbarIconButton : IconButton
    {
        /// <summary>
        /// Create a toolbar button with a set size
        /// </summary>
        public ToolbarIconButton(bool useDefaultBindings = true)
            : base()
        {
            // The chained assignment gives width and height the same value, so the button is
            // always square.
            this.WidthRequest =
            this.HeightRequest = ToolbarView.toolbarViewButtonSize;

            this.IconSize = ToolbarView.toolbarviewButtonIconSize;

            // Only UWP paints the toolbar color behind the button; other platforms let the toolbar
            // show through.
            this.BackgroundColor = Device.RuntimePlatform == Device.UWP
                ? Theme.ToolbarBackgroundColor 
                : Color.Transparent;

            this.VerticalOptions = LayoutOptions.Center;
            this.HorizontalOptions = LayoutOptions.Center;

            if (useDefaultBindings)
                SetDefaultBindings();

            this.SetBinding(IconButton.TintColorProperty, "MenuItemIcon", BindingMode.Default, new IconColorConverter());
        }

        class IconColorConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Any icon name not listed below keeps this default tint, and so does a null or
                // non-string value, since the cast yields null and no case matches it.
                string HeaderIconColor = Theme.IconButtonDefaultTintColor;

                // The main menu icon takes its color from the connection state.
                switch (value as string)
                {
                    case "reset":
                    case "back":
                    case "reload":
                    case "dots":
                        HeaderIconColor = Theme.ToolbarButtonTintColorStr;
                            break;

                    case "mainmenu":
                        HeaderIconColor = Connection.HamburgerTintColor;
                        break;
                }

                return HeaderIconColor;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Only source-to-target conversion is supported, so a two-way binding that pushes
                // a value back would throw.
                throw new NotSupportedException();
            }
        }
    }
}
