/*
 * Lays out one popup menu row as a main view above a separator BoxView along the bottom edge. The
 * separator's height and colour are bound to AddSeparatorAfter on the row's context. Its
 * visibility is bound to the popup's ItemsMenuItemCommand list so that it hides on the last item.
 * When the context changes, the row recomputes its height, greys out debug-only commands and binds
 * the separator visibility again. LayoutChildren places both children only when the size has
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace PriraLix.MobileErp {
	public class PopupTemplate : CustomLayout {
		IsLastConverterClass isLastConverter;
		ColorConverterClass colorConverter;
		HeightConverterClass heightConverter;

		protected View mainView { get; set; }
		View separator { get; set; }
		internal PopupView popupView { get; set; }

		/// <summary>
		/// createMainView is virtual and runs here, before a derived constructor body, so an
		/// override cannot rely on fields that the derived constructor sets.
		/// </summary>
		public PopupTemplate (PopupView popup) {
			popupView = popup;
			HorizontalOptions = LayoutOptions.FillAndExpand;
			VerticalOptions = LayoutOptions.FillAndExpand;
			Padding = 0;
			WidthRequest = popup.PopupWidth;
			Children.Add(mainView = createMainView());
			Children.Add(separator = createSeparator());
		}

		protected override void OnBindingContextChanged () {
			setViewHeight();

			// A null context, or one that is not an ICommandMenuItem, counts as not debug-only and
			// keeps its normal colours.
			if (((BindingContext as ICommandMenuItem)?.ValidForDebugModeOnly).GetValueOrDefault(false)) {
				var imgB = mainView as IconButton;

				if (imgB != null) {
					imgB.TintColor = "bcbcbc";
					imgB.TextColor = Color.FromHex("bcbcbc");
				}
				BackgroundColor = Color.FromHex("ececec");
			}

			base.OnBindingContextChanged();
			// The explicit-source binding does not follow the row's context, so it is set again
			// once the separator has the new context.
			separator.SetBinding (IsVisibleProperty, new Binding ("BindingContext.ItemsMenuItemCommand", converter: IsLastConverter, converterParameter: separator, source: popupView));
		}

		protected virtual void setViewHeight () {
			Command commandVM = BindingContext as Command;
			if (commandVM != null) {
				// Row height is the separator (2 when AddSeparatorAfter, else 1) plus
				// ButtonHeight. An expandable icon button instead uses 1.3 times the measured
				// title height, never less than ButtonHeight; a measured 50 with ButtonHeight 44
				// gives 65, so 67.
				var sepHeight = commandVM.AddSeparatorAfter ? 2 : 1;
				var mh = MenuTemplate.ButtonHeight;
				if (commandVM.IsExpandable && mainView is IconButton) {
					var mainButton = mainView as IconButton;
					// The title is measured against the button width minus the icon and six
					// paddings; padding is ManualPadding or a quarter of the icon size.
					var manpad = mainButton is PaddedIconButton ? (mainButton as PaddedIconButton).ManualPadding : mainButton.IconSize / 4;
					mh = 1.3 * DependencyService.Get<ISystemMethods>().MeasureStringHeight(commandVM.Title, mainButton.FontFamily, mainButton.FontSize, mainButton.WidthRequest - mainButton.IconSize - manpad * 6);
					mh = (mh > MenuTemplate.ButtonHeight) ? mh : MenuTemplate.ButtonHeight;
				}
				HeightRequest = (sepHeight + (commandVM.IsExpandable ? mh : MenuTemplate.ButtonHeight));
			}
		}
		protected virtual View createMainView () {
			return null;
		}
		double prevWidth { get; set; }
		double prevHeight { get; set; }
		protected override void LayoutChildren (double x, double y, double width, double height) {
			// Repeated passes at the same size do nothing; because both values start at 0, a first
			// pass at 0x0 is skipped too.
			if (width == prevWidth && height == prevHeight) {
				return;
			}
			prevHeight = height;
			prevWidth = width;
			WidthRequest = popupView.PopupWidth;
			HeightRequest = height;
			if(Device.RuntimePlatform == "UWP") {
				mainView.HeightRequest = height - separator.HeightRequest;
			}
			// With height 46 and a separator of 2, the main view spans 0 to 44 and the separator
			// the last 2 units.
			CustomLayout.SetLayoutBounds (mainView, new Rectangle (0, 0, width, height - separator.HeightRequest));
			CustomLayout.SetLayoutBounds (separator, new Rectangle (0, height - separator.HeightRequest, width, separator.HeightRequest));
			base.LayoutChildren(x, y, width, height);
		}
		View createSeparator () {
			var retVal = new BoxView{HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill};
			retVal.SetBinding (HeightRequestProperty, "AddSeparatorAfter", converter: HeightConverter);
			retVal.SetBinding (BackgroundColorProperty, "AddSeparatorAfter", converter: ColorConverter);
			retVal.SetBinding (IsVisibleProperty, new Binding ("BindingContext.ItemsMenuItemCommand", converter: IsLastConverter, converterParameter: retVal, source: popupView));
			return retVal;
		}


		IsLastConverterClass IsLastConverter {
			get {
				if (isLastConverter == null) {
					isLastConverter = new IsLastConverterClass();
				}
				return isLastConverter;
			}
		}
		ColorConverterClass ColorConverter {
			get {
				if (colorConverter == null) {
					colorConverter = new ColorConverterClass();
				}
				return colorConverter;
			}
		}
		HeightConverterClass HeightConverter {
			get {
				if (heightConverter == null) {
					heightConverter = new HeightConverterClass();
				}
				return heightConverter;
			}
		}

		class IsLastConverterClass : IValueConverter {
			/// <summary>
			/// Returns false only when the row's context equals the list's last item, which hides
			/// its separator. A missing view, context or list, or an empty list, leaves it visible.
			/// </summary>
			public object Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
				var view = parameter as View;
				if (view == null) {
					return true;
				}
				var itemVM = view.BindingContext;
				var items = value as IEnumerable<ICommandMenuItem>;
				if (itemVM == null || items == null || items.Count() == 0) {
					return true;
				}
				if (itemVM.Equals(items.Last())) {
					return false;
				}
				return true;
			}

			public object ConvertBack (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
				throw new NotImplementedException();
			}
		}
		class ColorConverterClass : IValueConverter {
			public object Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
				// A separator requested after the item takes PopupColor; otherwise
				// PopupSeparatorColor.
				return (bool)value ? PriraLix.MobileErp.Theme.PopupColor : PriraLix.MobileErp.Theme.PopupSeparatorColor;
			}

			public object ConvertBack (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
				throw new NotImplementedException();
			}
		}
		class HeightConverterClass : IValueConverter {
			public object Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
				// Matches sepHeight in setViewHeight, so the row height includes the separator's
				// height.
				return (bool)value ? 2 : 1;
			}

			public object ConvertBack (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
				throw new NotImplementedException();
			}
		}
	}
}
