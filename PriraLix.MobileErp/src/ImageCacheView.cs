/*
 * Builds a page of three control groups, each bound by property name to ImageCacheViewModel and
 * followed by a gray line: a load button with a progress bar, a maximum-size button with a
 * current-usage label, and a clear-cache button with a file-count label. The constructor must
 * compute viewWidth before it calls createView, because createButton and the progress bar take
 * their widths from it. No binding context is set here, so the bindings resolve against whatever
 * context the page is given later.
 */
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
	/// <summary>
	/// Content view for image cache
	/// </summary>
	class ImageCacheView : ContentPage
	{
		private const int sidePadding = 10;

		public ImageCacheView()
		{
			// Screen width minus the padding on both sides; for example, a 360 wide screen gives
			// 340, and each button and the progress bar then request 300.
			viewWidth = DependencyService.Get<ISystemMethods>().ScreenWidth - 2 * sidePadding;
			// This must run after viewWidth is set, because until then viewWidth is zero and every
			// control would request a width of -40.
			ChildView = createView();
		}

		public View createView()
		{
			var outerStack = new StackLayout()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(sidePadding)
			};

			var button = createButton();
			// Binding paths use nameof on the view model, so renaming a view model property also
			// updates the binding here.
			button.SetBinding(RoundedButton.CommandProperty, nameof(ImageCacheViewModel.LoadImagesCmd));
			button.SetBinding(RoundedButton.TextProperty, nameof(ImageCacheViewModel.LoadImagesText));
			outerStack.Children.Add(button);

			var progressBar = new ProgressBar();
			progressBar.SetBinding(ProgressBar.ProgressProperty, nameof(ImageCacheViewModel.LoadedRatio));
			progressBar.WidthRequest = viewWidth - 40;
			progressBar.HorizontalOptions = LayoutOptions.Center;
			outerStack.Children.Add(progressBar);

			outerStack.Children.Add(createSeparator());

			var sizeButton = createButton();
			sizeButton.SetBinding(RoundedButton.TextProperty, nameof(ImageCacheViewModel.MaxSizeText));
			sizeButton.SetBinding(RoundedButton.CommandProperty, nameof(ImageCacheViewModel.SetMaxSizeCmd));
			outerStack.Children.Add(sizeButton);

			var currentSizeLabel = createLabel();
			currentSizeLabel.SetBinding(Label.TextProperty, nameof(ImageCacheViewModel.CurrentUsageText));
			outerStack.Children.Add(currentSizeLabel);

			outerStack.Children.Add(createSeparator());

			var clearCacheButton = createButton();
			clearCacheButton.SetBinding(RoundedButton.TextProperty, nameof(ImageCacheViewModel.ClearCacheText));
			clearCacheButton.SetBinding(RoundedButton.CommandProperty, nameof(ImageCacheViewModel.ClearCacheCmd));
			outerStack.Children.Add(clearCacheButton);

			var currentFileCountLabel = createLabel();
			currentFileCountLabel.SetBinding(Label.TextProperty, nameof(ImageCacheViewModel.CurrentFileCountText));
			outerStack.Children.Add(currentFileCountLabel);

			outerStack.Children.Add(createSeparator());

			return outerStack;
		}

		double viewWidth { get; set; }

		RoundedButton createButton()
		{
			var ret = new RoundedButton()
			{
				HorizontalOptions = LayoutOptions.Center,
				WidthRequest = viewWidth - 40, 
				TintColor = "ffffff",
				BackgroundIndex = 1,
				PressedBackgroundColor = Theme.IconButtonDefaultPressedBackgroundColor
			};
			// On UWP only, the text colour and sizes follow the toolbar height; for example,
			// BarHeight 50 gives font 17.5, height 40 and icon size 8, where the cast truncates
			// any fraction.
			if (Device.RuntimePlatform == Device.UWP)
			{
				ret.TextColor = Color.White;
				ret.FontSize = ToolbarView.BarHeight * 0.35;
				ret.HeightRequest = ToolbarView.BarHeight * 0.8;
				ret.IconSize = (int)(ret.HeightRequest * 0.2);
			}

			return ret;
		}

		/// <summary>
		/// On Android, label text always aligns to the start; on other platforms it aligns to the
		/// end when the right-to-left setting is on.
		/// </summary>
		Label createLabel()
		{
			return new Label()
			{
				HorizontalOptions = Translate.RTL ? LayoutOptions.EndAndExpand : LayoutOptions.StartAndExpand,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = Device.RuntimePlatform == Device.Android ? TextAlignment.Start : Translate.RTL ? TextAlignment.End : TextAlignment.Start
			};
		}

		/// <summary>
		/// A one-unit-high gray box, used as a horizontal rule between the groups.
		/// </summary>
		View createSeparator()
		{
			return new BoxView()
			{
				HeightRequest = 1,
				Color = Color.Gray
			};
		}
	}
}
