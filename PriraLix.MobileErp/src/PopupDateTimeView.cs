/*
 * A date/time picker popup hosting a DateView bound two-way to the view model's CurrentValue. On
 * Android where the material-design version check passes, the platform service supplies the picker
 * dimensions and the popup width then follows the picker's requested width; elsewhere fixed
 * platform scales apply. Sizes are recalculated on each binding context change, and content height
 * is clamped to a screen-based maximum.
 */
using System;
using Xamarin.Forms;
using PriraLix.MobileErp.Models.DataModel;

namespace PriraLix.MobileErp
{
	public class PopupDatetimeView : PopupView
    {
		DateView dateView { get; set; }
		/// <summary>
		/// Portrait and landscape scales hold the same values, so orientation changes the result
		/// only through the landscape override in heightScale.
		/// </summary>
		const double pickerPortraitWidthScale = 0.8;
		const double pickerPortraitHeightScale = 0.9;
        const double pickerLandscapeWidthScale = 0.8;
        const double pickerLandscapeHeightScale = 0.9;
		const int datePpopupSpacing = 2;
        public double MaxContentHeight { get; set; }

		protected override View createPopupContent()
		{
			// e.g. popupHeight 400, standardSize 40, bar 48, spacing 2: 400 − 40 − 48 − 8 = 304.
			var height = popupHeight - standardSize - ToolbarView.BarHeight - (spacing) * 4; //spacing - 3 MarginBorder + 1 between editors
			dateView = new DateView
			{
				WidthRequest = PopupWidth,
                HeightRequest = height,
            };
			dateView.SetBinding(DateView.DateProperty, "CurrentValue", BindingMode.TwoWay);
			var basicLayout = getBasicLayout();
			basicLayout.Children.Add(dateView);
			return basicLayout;
		}

		/// <summary>
		/// Sizes are recalculated before the base handler runs, so anything reading PopupWidth,
		/// which returns dateView.WidthRequest on material design, sees the new width. Requires
		/// createPopupContent to have created dateView.
		/// </summary>
		protected override void OnBindingContextChanged()
		{
            recalculatePopupSize();
            base.OnBindingContextChanged();
			var myBindingContext = BindingContext as PopupDatetimeViewModel;
			if (myBindingContext == null)
				return;
			// The current value is pushed into the picker directly in addition to the two-way
			// binding.
			dateView.Date = myBindingContext.CurrentValue;
		}

        public void reLayout()
        {
            allocatePopup();
        }

        /// <summary>
        /// Height is left unrestricted only for the date picker (IsTime false) on Android where the
        /// 6.0 check passes; every other case defers to the base.
        /// </summary>
        protected override bool restrictHeight 
        { 
            get 
            {
                var bindingContext = BindingContext as PopupDatetimeViewModel;
                if (bindingContext == null || !isMaterialDesign)
                    return base.restrictHeight;
                if (isAndroidM && bindingContext?.IsTime == false)
                    return false;
                return base.restrictHeight;
            }
        }

		protected override void allocatePopup()
		{
			base.allocatePopup();
			CustomLayout.SetLayoutBounds(dateView, new Rectangle(0, 0, PopupWidth, popupContent.HeightRequest)); 
		}

        /// <summary>
        /// Runs only for a PopupDatetimeViewModel on material design; the platform gets the current
        /// PopupWidth, the available height and the time and spinner flags, and its result is
        /// applied only when both dimensions are positive, otherwise the previous sizes remain.
        /// </summary>
        void recalculatePopupSize()
        {
            var pickerDateTimeViewModel = BindingContext as PopupDatetimeViewModel;
            if (pickerDateTimeViewModel == null || !isMaterialDesign)
                return;
            var constrains = Xamarin.Forms.DependencyService.Get<ISystemMethods>();
            var height = popupHeight - standardSize - ToolbarView.BarHeight - (spacing) * 4; //spacing - 3 MarginBorder + 1 between editors
            var dimensions = constrains.CalculatePickerDimensions(PopupWidth, height,
                pickerDateTimeViewModel.IsTime, pickerDateTimeViewModel.IsSpinner);
            if(dimensions.X > 0 && dimensions.Y > 0)
            {
                dateView.WidthRequest = dimensions.X;
                dateView.HeightRequest = dimensions.Y;
            }
        }
        bool isMaterialDesign { get => Device.RuntimePlatform == Device.Android && Xamarin.Forms.DependencyService.Get<ISystemMethods>().CheckOSVersion(5, 0); }
        bool isAndroidM { get => Device.RuntimePlatform == Device.Android && Xamarin.Forms.DependencyService.Get<ISystemMethods>().CheckOSVersion(6, 0); }
        /// <summary>
        /// Before dateView exists the width is widthScale times screen width, e.g. 0.8 × 400 = 320
        /// on a portrait phone; afterwards it is the picker's requested width, so
        /// recalculatePopupSize both reads and sets it.
        /// </summary>
        public override double PopupWidth
        {
            get
            {
                var constrains = Xamarin.Forms.DependencyService.Get<ISystemMethods>();
                if (!isMaterialDesign)
                    return base.PopupWidth;
                if (dateView == null)
                    return widthScale * constrains.ScreenWidth;
                return dateView.WidthRequest;
            }
        }

        public override void DisposeResources()
        {
            base.DisposeResources();
        }

		protected override double getContentHeight(double usedHeight)
		{
            var constrains = Xamarin.Forms.DependencyService.Get<ISystemMethods>();
            // Material design and the UWP date picker use the picker's own height; all other cases
            // use five button sizes.
            double retVal = isMaterialDesign ? dateView.HeightRequest 
                : Device.RuntimePlatform == Device.UWP && (BindingContext as PopupDatetimeViewModel)?.IsTime == false
                ? dateView.HeightRequest : ToolbarView.ButtonSize * 5;
            double maxContentHeight = dateViewMaxHeight(usedHeight);
            if (retVal > maxContentHeight)
            {
                Logger.AddMessageToLog($"DateTime popup calculated height is bigger than max avaliablee height. Calculated height: {retVal}, max height: {maxContentHeight}");
            }
            // e.g. screen height 800, heightScale 0.9, usedHeight 0 and ButtonSize 48: the maximum
            // is 720 − 96 = 624, so a 700-unit picker is cut to 624 and logged.
            return (retVal > maxContentHeight) ? maxContentHeight : retVal;
        }

        /// <summary>
        /// A non-positive usedHeight is replaced by two button sizes.
        /// </summary>
        double dateViewMaxHeight(double usedHeight = 0)
		{
            if (usedHeight <= 0)
                usedHeight = ToolbarView.ButtonSize * 2;
            return DependencyService.Get<ISystemMethods>().ScreenHeight * heightScale - usedHeight;
        }
		protected override int getSpacing() { return datePpopupSpacing; }
        /// <summary>
        /// UWP always gets 0.7 and non-material iOS 0.95. On material design tablets get 0.5 and
        /// phones 0.8, and this getter also stores the screen width in screenWidth as a side
        /// effect.
        /// </summary>
        protected override double widthScale
        {
            get
            {
                if (Device.RuntimePlatform == "UWP")
                    return 0.7;
                if (!isMaterialDesign)
                {
                    if(Device.RuntimePlatform == Device.iOS)
                        return 0.95;
                    return base.widthScale;

                }
                var sys = DependencyService.Get<ISystemMethods>();
                double scale = sys.ScreenWidth > sys.ScreenHeight ? pickerLandscapeWidthScale : pickerPortraitWidthScale;
                scale = Device.Idiom == TargetIdiom.Tablet ? 0.5 : scale;
                screenWidth = sys.ScreenWidth;
                return scale;
            }
        }
        /// <summary>
        /// On material design the scale is 0.9, except landscape on non-phone devices without low
        /// density, which gets 0.5.
        /// </summary>
        protected override double heightScale
        {
            get
            {
                if (!isMaterialDesign)
                    return base.heightScale;
                var sys = DependencyService.Get<ISystemMethods>();
                var isLandscape = sys.ScreenWidth > sys.ScreenHeight;
                double scale = isLandscape ? pickerLandscapeHeightScale : pickerPortraitHeightScale;
                scale = Device.Idiom == TargetIdiom.Phone || sys.DensityQuality == DensityQulity.Low ? scale : isLandscape ? 0.5 : scale;
                return scale;
            }
        }
    }
}
