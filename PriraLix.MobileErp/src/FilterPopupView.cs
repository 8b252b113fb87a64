/*
 * A side popup that lists filter entries grouped under header cells. It sits against the right
 * screen edge, or the left in RTL, at a width that depends on screen orientation and device idiom.
 * createItemList builds the grouped list bound to ListedItems. allocatePopup first places the
 * content through setCustomPosition, runs the base allocation, and then clears any leftover
 * horizontal translation after the first appearing animation. FilterPopupMenuTemplate is the
 * per-row layout holding a single full-size IconButton whose command parameter is the item's Name.
 */
using Xamarin.Forms;
namespace PriraLix.MobileErp
{
	public class FilterPopupView : ChooseListView
	{
		#region Constructors

		public FilterPopupView() : base()
		{
			base.Content.WidthRequest = PopupWidth;
			// The content stays transparent until animatePopupAppearing applies the popup
			// background.
			base.Content.BackgroundColor = Color.Transparent;
		}

		#endregion
		#region Overrides
		protected override View createItemList()
		{
			var layout = new ListView();
			layout.WidthRequest = PopupWidth;
			layout.BackgroundColor = Theme.PopupContentBackgroundColor;
			layout.ItemTemplate = new DataTemplate(() => new FilterPopupMenuTemplateCell(this));
			layout.IsGroupingEnabled = true;
			layout.HasUnevenRows = true;
			layout.SeparatorColor = Color.Transparent;
			layout.SeparatorVisibility = SeparatorVisibility.None;

			// In LTR the popup starts at the screen width minus the popup width, for example 1000
			// - 400 = 600; in RTL it starts at 0.
			popupStartX = Translate.RTL ? 0 : DependencyService.Get<ISystemMethods>().ScreenWidth - PopupWidth;

			layout.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "ListedItems");

			layout.GroupHeaderTemplate = new DataTemplate(() => new HeaderViewCell(this));
			// Android uses -1 so uneven rows size themselves; other platforms get a fixed
			// CellButtonHeight plus one.
			layout.RowHeight = Device.RuntimePlatform == "Android" ? -1 : (int)CellButtonHeight+1;
			return layout;
		}

		/// <summary>
		/// This only acts when the context is a FilterPopupViewModel and ISystemMethods resolves.
		/// It then spans the full screen height, and in LTR it switches the model to a custom
		/// position with start coordinates (0, 0).
		/// </summary>
		private void setCustomPosition()
		{
			var dependency = DependencyService.Get<ISystemMethods>();
			var model = BindingContext as FilterPopupViewModel;
			if (model != null && dependency != null)
			{
				base.Content.WidthRequest = PopupWidth;
				popupStartX = Translate.RTL ? 0 : dependency.ScreenWidth - PopupWidth;
				CustomLayout.SetLayoutBounds(Content,
					new Rectangle(popupStartX, 0,
					    PopupWidth,
										 dependency.ScreenHeight));
				if (!Translate.RTL)
				{
					model.Position = PopupPosition.Custom;
					model.MyModel.StartCoordinates = new Point(0, 0);
				}
			}
		}

		/// <summary>
		/// Set to false by the first appearing animation; after that, allocatePopup resets
		/// TranslationX.
		/// </summary>
		private bool firstTime=true;
		protected override void animatePopupAppearing()
		{
			base.Content.BackgroundColor = Theme.PopupBackgroundColor;
			firstTime = false;
		}

		protected override double getContentHeight(double usedHeight)
		{
			// The list fills whatever popup height the other popup parts leave.
			itemsList.HeightRequest = popupHeight - usedHeight;
			return itemsList.HeightRequest;
		}

		protected override void allocatePopup()
		{
			setCustomPosition();
			base.allocatePopup();
			if(!firstTime && Content.TranslationX!=0)
				Content.TranslationX = 0;
		}

        /// <summary>
        /// Sizes are scaled from the toolbar bar height, for example 50 gives font 20, icon 20,
        /// button 35 and cell button 42.
        /// </summary>
        internal static double ButtonFontSize = ToolbarView.BarHeight * 0.4;
        internal static int ButtonIconSize = (int)(ToolbarView.BarHeight * 0.4);
        internal static double ButtonHeight = ToolbarView.BarHeight * 0.7;
        internal static double CellButtonHeight = ButtonHeight* 1.2;
		const double iconSizeMult = 0.4;
		const double fontSizeMult = 0.4;

		/// <summary>
		/// Portrait uses 66% of the screen width and landscape 40%, scaled by 0.8 on tablets. For
		/// example, a phone at 360 wide in portrait gives 237.6, and a tablet at 1280 in landscape
		/// gives 409.6.
		/// </summary>
		public override double PopupWidth
		{
			get
			{
				var dependency = DependencyService.Get<ISystemMethods>();

				var factor = Device.Idiom == TargetIdiom.Tablet ? 0.8 : 1;

				return factor*(dependency.ScreenWidth < dependency.ScreenHeight ?
					dependency.ScreenWidth * 0.66 : dependency.ScreenWidth * 0.4);
			}
		}

		protected override double popupHeight {
			get{
				// The screen height less one, less a fixed 24 on Android, or the status bar and
				// safe area elsewhere.
				return DependencyService.Get<ISystemMethods>().ScreenHeight - 1 -
                    (Device.RuntimePlatform=="Android" ? 24: ToolbarView.StatusBarHeight+ DependencyService.Get<ISystemMethods>().SafeAreaSize());
			}
		}

		protected override int getSpacing()
		{
			return 0;
		}
		#endregion
	}

	/// <summary>
	/// A row layout for the filter popup: one IconButton filling the row, laid out again only when
	/// the size changes.
	/// </summary>
	public class FilterPopupMenuTemplate : CustomLayout
	{
		#region Variables

        IValueConverter _notEmptyConverter;

		#endregion

		private IconButton buttonView { get; set; }
		internal PopupView popupView { get; set; }
		#region Constructors
		public FilterPopupMenuTemplate(PopupView popup):base()
		{
			popupView = popup;
			HorizontalOptions = LayoutOptions.FillAndExpand;
			VerticalOptions = LayoutOptions.FillAndExpand;
			Padding = 0;

			WidthRequest = popup.PopupWidth;
            // The button height is divided by the system FontRatio, and the button uses the same
            // height.
            HeightRequest = FilterPopupView.ButtonHeight/DependencyService.Get<ISystemMethods>().FontRatio;

            Children.Add(buttonView = createButton());
		}

		#endregion
		#region Methods
		protected IconButton createButton()
		{
			var btn = new IconButton()
			{
				WidthRequest = popupView.PopupWidth,
                HeightRequest = FilterPopupView.ButtonHeight / DependencyService.Get<ISystemMethods>().FontRatio,
                IconSize = FilterPopupView.ButtonIconSize,
                BackgroundColor = Theme.PopupContentBackgroundColor,
                FontSize = Theme.ListCellViewFontSize,
                IconPosition = IconPosition.End,
                TintColor = Theme.PopupIconColorStr,
				HorizontalOptions=LayoutOptions.Fill,
				TextColor = Theme.MenuViewTextColor,
				ClickAnimationEnabled=false,
			};
			if(Device.RuntimePlatform=="UWP")
				btn.SingleLineText = true;
			btn.SetDefaultBindings(false);
			// The item's Name is passed to the button command through the binding.
			btn.SetBinding(Button.CommandParameterProperty, "Name");
			return btn;
		}

        IValueConverter notEmptyConverter
        {
            get { return _notEmptyConverter ?? (_notEmptyConverter = new NotEmptyConverter()); }
        }

		double prevWidth {get;set;}
		double prevHeight {get;set;}
		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			// Skips relayout when the size is unchanged, so repeated passes with equal bounds cost
			// nothing.
			if (width == prevWidth && height == prevHeight)
				return;
			prevHeight = height;
			prevWidth = width;
			WidthRequest = popupView.PopupWidth;
			HeightRequest = height;
			if(Device.RuntimePlatform=="UWP")
				buttonView.HeightRequest = height;
			SetLayoutBounds(buttonView, new Rectangle(0, 0, width, height));
			base.LayoutChildren(x, y, width, height);
		}

		private View createSeparator()
		{
			var sep= new BoxView();
			sep.HeightRequest = 2;
			sep.HorizontalOptions = LayoutOptions.Fill;
			sep.VerticalOptions = LayoutOptions.Fill;
			sep.BackgroundColor = Theme.MenuViewTextColor;
			sep.SetBinding(BoxView.IsVisibleProperty, "AddSeparatorAfter");
			return sep;
		}
		#endregion
	}
}
