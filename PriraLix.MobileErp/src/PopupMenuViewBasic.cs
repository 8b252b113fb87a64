/*
 * Base for popup menus that fit their item area into the popup height left over. getContentHeight
 * measures either an ItemStack of fixed-height children or a ListView with a fixed row height, and
 * limits the result to popupHeight minus the height already used. It sets scrollItems when the
 * stack does not fit. PopupWidth reads the screen width from the platform service when none is set
 * yet, and OnSizeAllocated applies that width to itemsList.
 */
using System;
using System.Linq;
using Xamarin.Forms;


namespace PriraLix.MobileErp {
	public abstract class PopupMenuViewBasic : PopupView {


		protected SeparatorVisibleConverter separatorVisible;
		protected abstract View createItemList();
		protected bool scrollItems { get; set; }

		protected override double getContentHeight (double usedHeight) {
			double height = 0;
			double actualHeight = 0;
			double allowedHeight = popupHeight - usedHeight;
			if (itemsList as ItemStack is ItemStack && (itemsList as ItemStack).Children != null) {
				// height counts only children that still fit below allowedHeight, while
				// actualHeight counts all of them; with 100 allowed and children of 40, 40, 40,
				// height is 80 and actualHeight 120.
				foreach (var item in (itemsList as ItemStack).Children) {

					if (height + item.HeightRequest < allowedHeight) {
						height += item.HeightRequest;
					}
					actualHeight += item.HeightRequest;
				}
				itemsList.HeightRequest = actualHeight;
				// Adds 2 when OK/Cancel buttons are shown; in the example above 82 is still below
				// 120, so scrollItems is set.
				height += (BindingContext is IPopupViewModel && (BindingContext as IPopupViewModel).ButtonsMode != OkCancelMode.None) ? 2 : 0;
				if (height < itemsList.HeightRequest) {
					scrollItems = true;
				}
			}
			else if (itemsList as ListView is ListView && (itemsList as ListView).ItemsSource != null) {
				int itemCount = (itemsList as ListView).ItemsSource.Cast<object>().Count();
				// Whole rows that fit, truncated: 250 allowed with RowHeight 40 gives 6, so 10
				// items yield 240.
				int actualItemCount = (int)(allowedHeight / (itemsList as ListView).RowHeight);
				height = (itemsList as ListView).RowHeight * (itemCount > actualItemCount ? actualItemCount : itemCount);
			}
			return height;
		}

		protected override int getSpacing () {
			return 0;
		}
		protected override void OnSizeAllocated (double width, double height) {
			base.OnSizeAllocated(width, height);

			if (itemsList != null) {
				itemsList.WidthRequest = PopupWidth;
			}
		}

		public override double PopupWidth {
			get {
				double popupWidth;
				if (screenWidth <= 0) {
					ISystemMethods actualMethod = DependencyService.Get<ISystemMethods>();
					screenWidth = actualMethod.ScreenWidth;
				}
				popupWidth = widthScale * screenWidth;
				// On UWP a scaled width under 400 is replaced by the screen width less
				// paddingPercentage of it.
				if (Device.RuntimePlatform == "UWP" && popupWidth < 400) {
					popupWidth = screenWidth - screenWidth * paddingPercentage;
				}
				return popupWidth;
			}
		}
		protected View itemsList { get; set; }
		protected SeparatorVisibleConverter SeparatorVisible {
			get {
				if (separatorVisible == null) {
					separatorVisible = new SeparatorVisibleConverter();
				}
				return separatorVisible;
			}
		}

		protected class SeparatorVisibleConverter : IValueConverter {
			/// <summary>
			/// True when the bound mode is None; the cast throws if the value is null or not an
			/// OkCancelMode.
			/// </summary>
			public object Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
				return ((OkCancelMode)value == OkCancelMode.None);
			}

			public object ConvertBack (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
				throw new NotImplementedException();
			}
		}

	}
}
