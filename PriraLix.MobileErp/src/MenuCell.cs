/*
 * Builds one menu row: an icon button with a thin separator below it. On Android the two sit in a
 * MenuCellLayout whose bounds ResizeCell sets by hand each time the binding context changes. Other
 * platforms use a vertical StackLayout sized from the menu view's width. The static factories
 * build the button and separator from the MenuView's sizes, and bind them to the row item's text
 * and its AddSeparatorAfter flag.
 */
using CarouselView.FormsPlugin.Abstractions;
using Plugin.CortexDecoderUnifiedXF;
using PriraLix.MobileErp.Models;
using Syncfusion.SfImageEditor.XForms;
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace PriraLix.MobileErp
{
    public class MenuCell : ViewCell, IResizableCell
	{
		/// <summary>
		/// Supplies icon size, row height, font size and width; CreateIconButton and menuHeight
		/// fall back to 0 when it is null.
		/// </summary>
		private MenuView menuView;
		/// <summary>
		/// ResizeCell subtracts this from the row height so that button plus separator fill the
		/// row, e.g. menuHeight 44 gives a 43.4 button.
		/// </summary>
		public const double SeparatorSize = 0.6;
		public MenuCell(MenuView menuView)
		{
			this.menuView = menuView;
			View = createStack();
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			if (BindingContext == null)
			{
				return;
			}
			// The zero arguments are placeholders: on Android ResizeCell replaces them with the
			// screen width and menuHeight.
			if (Device.RuntimePlatform == Device.Android)
			{
				ResizeCell(0, 0);
			}
		}
		private View createStack()
		{
			Layout<View> ret;
			if (Device.RuntimePlatform == Device.Android)
			{
				ret = new MenuCellLayout
				{
					HorizontalOptions = LayoutOptions.Fill,
					VerticalOptions = LayoutOptions.Fill
				};
			}
			else
			{
				ret = new StackLayout
				{
					Spacing = 0,
					Orientation = StackOrientation.Vertical,
					HorizontalOptions = LayoutOptions.FillAndExpand
				};
			}
			ret.Children.Add(createIconButton());
			ret.Children.Add(createSeparator());
			return ret;
		}
		private View createIconButton()
		{
			return CreateIconButton(menuView);
		}
        internal static IconButton CreateIconButton(MenuView menuView)
        {
            FormattedIconButton btn = new FormattedIconButton()
            {
                IconPosition = IconPosition.End,
                BorderWidth = 0,
                BackgroundColor = Theme.DefaultBgColor,
                TintColor = Theme.MenuViewTextColorStr,
                TextColor = Theme.MenuViewTextColor,
                IconSize = menuView?.MenuIconSize ?? 0,
                HeightRequest = menuView?.MenuHeight ?? 0,
                FontSize = menuView?.FontSize ?? 0,
                PressedBackgroundColor = Theme.IconButtonDefaultPressedBackgroundColor
            };
            if (Device.RuntimePlatform == Device.Android)
            {
                btn.HorizontalOptions = LayoutOptions.Fill;
                btn.VerticalOptions = LayoutOptions.Fill;
            }
            else
            {
                btn.WidthRequest = menuView.MenuWidth;
                btn.HorizontalOptions = LayoutOptions.FillAndExpand;
            }
            // Connections rows bind preformatted text from FormattedName; every other menu binds
            // the icon-plus-text string of a CommandLink.
            if (menuView is ConnectionsView)
                btn.SetBinding(FormattedIconButton.FormattedTextProperty, "FormattedName");
            else
                btn.SetBinding(FormattedIconButton.TextToDrawProperty, nameof(CommandLink.ButtonTextWithIcon));
            // True only on iOS while the app's current view model is a ConnectionsViewModel; the
            // flag is handed to SetDefaultBindings.
            bool useButtonForPressed = Device.RuntimePlatform == Device.iOS && App.INSTANCE.CurrentViewModel is ConnectionsViewModel;
            btn.SetDefaultBindings(useButtonForPressed);
            return btn;
        }
		private View createSeparator()
		{
			return CreateSeparator();
		}
        internal static BoxView CreateSeparator()
        {
            BoxView ret = new BoxView { HeightRequest = SeparatorSize };
            // true gives Theme.PopupColor, any other value, null included, gives
            // Theme.PopupSeparatorColor.
            ret.SetBinding(BoxView.ColorProperty, "AddSeparatorAfter", converter: separatorBackgroundColor);
            if (Device.RuntimePlatform == Device.Android)
            {
                ret.HorizontalOptions = LayoutOptions.Fill;
                ret.VerticalOptions = LayoutOptions.Fill;
            }
            else
            {
                ret.HorizontalOptions = LayoutOptions.FillAndExpand;
            }
            return ret;
        }

		private static SeparatorBackgroundColorConverter _separatorBackgroundColor;
		/// <summary>
		/// Created on first use and then shared by every separator; there is no locking around the
		/// creation.
		/// </summary>
		private static SeparatorBackgroundColorConverter separatorBackgroundColor
		{
			get
			{
				if (_separatorBackgroundColor == null)
				{
					_separatorBackgroundColor = new SeparatorBackgroundColorConverter();
				}
				return _separatorBackgroundColor;
			}
		}
		public class SeparatorBackgroundColorConverter : IValueConverter
		{
			public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
			{
				return value is bool && (bool)value ? Theme.PopupColor : Theme.PopupSeparatorColor;
			}

			public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
			{
				throw new NotImplementedException();
			}
		}
		/// <summary>
		/// Yields 0 without a menu view, which makes the Android row zero high.
		/// </summary>
		public double menuHeight
		{
			get
			{
				if (menuView == null)
				{
					return 0;
				}
				return menuView.MenuHeight;
			}
		}
		public void ResizeCell(double width, double height)
		{
			if (Device.RuntimePlatform == Device.Android)
			{
				MenuCellLayout layout = View as MenuCellLayout;
				if (layout == null)
				{
					return;
				}
				width = DependencyService.Get<ISystemMethods>().ScreenWidth;
				height = menuHeight;
				// Static flag, so it pauses updates on every CustomLayout until it is cleared
				// below, letting all bounds be set before one Layout pass.
				CustomLayout.DoNotUpdateLayout = true;
				layout.WidthRequest = width;
				layout.HeightRequest = height;
				CustomLayout.SetLayoutBounds(layout, new Rectangle(0, 0, width, height));
				foreach (View view in layout.Children)
				{
					view.WidthRequest = width;
					// The separator keeps its own height (SeparatorSize); the button takes the
					// rest of the row.
					if (view is BoxView)
					{
						CustomLayout.SetLayoutBounds(view, new Rectangle(0, 0, width, view.HeightRequest));
					}
					else
					{
						CustomLayout.SetLayoutBounds(view, new Rectangle(0, 0, width, height - SeparatorSize));
						view.HeightRequest = height - SeparatorSize;
					}
				}
				CustomLayout.DoNotUpdateLayout = false;
				layout.Layout(new Rectangle(0, 0, width, height));
			}
			else
			{
				StackLayout layout = View as StackLayout;
				if (layout == null)
				{
					return;
				}
				// Off Android the width argument is ignored in favour of MenuWidth, while the
				// height argument is used as given.
				layout.WidthRequest = menuView.MenuWidth;
				layout.HeightRequest = height;
				foreach (View view in layout.Children)
				{
					view.WidthRequest = menuView.MenuWidth;
				}
			}
		}

		/// <summary>
		/// Lets the cell's layout ask the owning menu view to change the list row height.
		/// </summary>
		internal void ExpandRowHeight(double height)
		{
			menuView.ExpandRowHeight(height);
		}
	}
}
