/*
 * A page view that lets the user sign: a show-document button, a signature pad and a draggable
 * splitter that resizes the pad. The splitter calls UpdatePanesPosition through ISplittable. That
 * method keeps the pad height and the splitter position within limits, lays the views out again
 * and saves the position to Preference, keyed by connection name and orientation. The saved
 * position is restored at construction, when the binding context changes and when the size
 * changes. HasSigned is bound two-way to the view model; setting it to true copies the pad's
 * points into the model.
 */
using System.Linq;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class SignatureView : PageView, ISplittable
	{
		/// <summary>
		/// Defaults to false. OnHasSignedChanged runs whenever the value changes, including changes
		/// that come through the two-way binding set in the constructor.
		/// </summary>
		public static BindableProperty HasSignedProperty = BindableProperty.Create(
			"HasSigned", typeof(bool), typeof(SignatureView), false, BindingMode.OneWay, null, OnHasSignedChanged);

		public bool HasSigned
		{
			get
			{
				return (bool)GetValue(HasSignedProperty);
			}
			set
			{
				SetValue(HasSignedProperty, value);
			}
		}

		/// <summary>
		/// Lower bound for both the pad height and the splitter position; layoutOptionalView raises
		/// the position to this value when it is smaller.
		/// </summary>
		double signMinimumHeight = ToolbarView.BarHeight * 2;
		/// <summary>
		/// A value of -1 means no size has been recorded yet. OnSizeAllocated skips restoring until
		/// allocateViews stores a positive size.
		/// </summary>
		double prevWidth = -1;
		double prevHeight = -1;

		const string signSplitterPositionValueName = "signSplitterPositionValueName";

		/// <summary>
		/// Upper bound for the pad height while dragging. It is computed from the screen height in
		/// restoreSplittersPosition and from the available height in layoutOptionalView.
		/// </summary>
		private double maxAvaliableSignHeight { get; set; }
		private double maxSignSplitterPosition { get; set; }
		const string portraitSign = "portraitSign";
		const string landscapeSing = "landscapeSing";

		private SignaturePadView signPad;
		private SignatureFrame frame;
		private IconButton showPdfButton;
		private Splitter signSplitter;
		const float padding = 3; //border width, margin.
		/// <summary>
		/// A negative sentinel returned when no usable stored position exists. It fails every "&gt;
		/// 0" check, so restore and drag do nothing and nothing is saved, until layoutOptionalView
		/// raises it to signMinimumHeight.
		/// </summary>
		const double splitterInitialPos = -100000;
		const double splinterThickness = 20;

		double signSplitterPos = 0;

		/// <summary>
		/// Values that are not bool are logged and ignored. Only a change to true copies points. If
		/// the sender is not a SignatureView, or any link in the pad or delegate chain is null,
		/// SignaturePoints is set to null or left untouched.
		/// </summary>
		public static void OnHasSignedChanged(object sender, object oldValue, object newValue)
		{
			if (!(newValue is bool))
			{
				Logger.AddMessageToLog("SignatureView OnHasSignedChanged received not bool value");
				return;
			}
			if ((bool)newValue)
			{
				SignatureView signatureView = sender as SignatureView;
				if (signatureView?.BindingContext is SignatureViewModel svm)
				{
					svm.SignaturePoints = signatureView?.signPad?.GetPointsFunc?.Invoke();
				}
			}
		}

        public SignatureView()
        {
            this.SetBinding(HasSignedProperty, "HasSigned", mode: BindingMode.TwoWay);

			CustomLayout childView = new CustomLayout();

			frame = new SignatureFrame(){HeightRequest = splinterThickness,
									     WidthRequest = Xamarin.Forms.DependencyService.Get<ISystemMethods>().ScreenWidth - padding*2};

			showPdfButton = createShowPdfButton();
			childView.Children.Add(showPdfButton);

			signPad = new SignaturePadView()
			{
				HeightRequest = this.signMinimumHeight
			};
			childView.Children.Add(signPad);

			// The splitter gets this view as its ISplittable, so its drag deltas arrive in
			// UpdatePanesPosition.
			signSplitter = new Splitter(this, splinterThickness)
			{
				WidthRequest = Xamarin.Forms.DependencyService.Get<ISystemMethods>().ScreenWidth - padding*2,
				ForegroundColor = Theme.SignaturePadBorderColor
			};
			childView.Children.Add(signSplitter);

			this.optionalView = childView;

			// Runs after the pad and splitter exist, because it reads the splitter's height and
			// may set the pad's height.
			this.restoreSplittersPosition();
        }

		private IconButton createShowPdfButton()
		{
			IconButton showPdfButton = new IconButton()
			{
				HeightRequest = ToolbarView.BarHeight,
				Text = Translate.getTranslation("display_document"),
				TextColor = Theme.IconButtonDefaultTextColor,
				TintColor = Theme.IconButtonDefaultTintColor,
				BackgroundColor = Color.FromHex(Theme.IconButtonBackgrounds.ElementAt(0)),
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill,
				CornerRadius = 0,
				PressedBackgroundColor = Theme.IconButtonDefaultPressedBackgroundColor,
				FontFamily = Theme.DefaultFontFamily,
				PushIconUp = false,
				Padding = new Thickness(0, 5, 0, 5),
			};
			showPdfButton.SetBinding(Button.CommandProperty, "ShowUriCommand");
			return showPdfButton;
		}

		protected override void layoutOptionalView(double availableWidth, double availableHeight)
		{
			double optionalViewHeight = 0;

			double minHeight = this.calculateItemsTotalHeight();

			// Example: available height 600, title bar 50, OK/Cancel bar 50 and splitter 20 give a
			// maximum pad height of 480. The splitter limit is 580, or 630 when the OK/Cancel
			// buttons are at the top. Both limits use the splitter height from before the next
			// line updates it.
			this.maxAvaliableSignHeight = availableHeight - titleBar.HeightRequest - okCancelBar.HeightRequest - signSplitter.HeightRequest;

			this.maxSignSplitterPosition = availableHeight - signSplitter.HeightRequest + (OkCancelBar.OkCancelButtonsPosition == ViewPosition.Top ? okCancelBar.HeightRequest : 0);

			// The splitter collapses to zero height when calculateItemsTotalHeight returns 0 or
			// less.
			this.signSplitter.HeightRequest = minHeight > 0 ? splinterThickness : 0;

			if (this.maxAvaliableSignHeight > 0 && this.signPad.HeightRequest > maxAvaliableSignHeight)
			{
				this.signPad.HeightRequest = maxAvaliableSignHeight;
			}

			if (this.signSplitterPos < this.signMinimumHeight)
			{
				this.signSplitterPos = this.signMinimumHeight;
			}

			// Example: button 50, pad 200, padding 3 and splitter 20 give 273; this height is
			// capped at the available height.
			optionalViewHeight = showPdfButton.HeightRequest + signPad.HeightRequest + padding + signSplitter.HeightRequest;
			if(optionalViewHeight > availableHeight)
			{
				optionalViewHeight = availableHeight;
			}

			layoutView(availableWidth);

			this.optionalView.HeightRequest = optionalViewHeight;
			this.optionalView.WidthRequest = availableWidth;

			base.layoutOptionalView(availableWidth, availableHeight);
		}

		/// <summary>
		/// Stacks the children downward starting at y = padding. The splitter goes above the button
		/// when optionalViewBottom is set and below the pad otherwise. The button has zero height
		/// unless the view model has an HtmlFile, which moves the pad up to y = 2 × padding.
		/// </summary>
		private void layoutView(double availableWidth)
		{
			double w = availableWidth - (padding*2);
			double y = padding;

			if (this.optionalViewBottom)
			{
				CustomLayout.SetLayoutBounds(this.signSplitter,
					new Rectangle(
						padding,
						y,
						w,
						this.signSplitter.HeightRequest));

				y += this.signSplitter.HeightRequest;
			}

			
			this.showPdfButton.HeightRequest = this.BindingContext is SignatureViewModel svm && !string.IsNullOrEmpty(svm.HtmlFile) ? ToolbarView.BarHeight : 0;

			CustomLayout.SetLayoutBounds(this.showPdfButton,
					new Rectangle(
						padding,
						y,
						this.showPdfButton.WidthRequest,
						this.showPdfButton.HeightRequest));
			
			y += padding + this.showPdfButton.HeightRequest;


			CustomLayout.SetLayoutBounds(this.signPad,
					new Rectangle(
						padding,
						y,
						w,
						this.signPad.HeightRequest));

			y += this.signPad.HeightRequest;


			if (!this.optionalViewBottom)
			{
				CustomLayout.SetLayoutBounds(this.signSplitter,
					new Rectangle(
						padding,
						y,
						w,
						this.signSplitter.HeightRequest));
			}
		}

		protected override void OnBindingContextChanged()
		{
			this.restoreSplittersPosition();

			base.OnBindingContextChanged();

			if (this.BindingContext is SignatureViewModel svm)
			{
				// A page without a signaturePadBottom value (null) puts the splitter below the
				// pad. The cast assumes that svm.myPage is a SignaturePage.
				this.optionalViewBottom = (svm.myPage as SignaturePage).signaturePadBottom.GetValueOrDefault();
			}
		}

		/// <summary>
		/// Acts only on a positive stored position. The pad takes that height unless it exceeds the
		/// screen-based maximum (screen height minus the bars, the splitter and one toolbar), in
		/// which case it drops to the minimum. The splitter position is then capped at its own
		/// limit.
		/// </summary>
		private void restoreSplittersPosition()
		{
			this.signSplitterPos = getSplittersPosition(false);
			if (this.signSplitterPos > 0)
			{
                double maxHeight = Xamarin.Forms.DependencyService.Get<ISystemMethods>().ScreenHeight;

                this.maxAvaliableSignHeight = maxHeight - titleBar.HeightRequest - okCancelBar.HeightRequest - signSplitter.HeightRequest - ToolbarView.BarHeight;
				this.signPad.HeightRequest = this.signSplitterPos > maxAvaliableSignHeight ? signMinimumHeight : this.signSplitterPos;

				this.maxSignSplitterPosition = maxHeight - signSplitter.HeightRequest + (OkCancelBar.OkCancelButtonsPosition == ViewPosition.Top ? okCancelBar.HeightRequest : 0);
				if (this.signSplitterPos > maxSignSplitterPosition)
				{
					this.signSplitterPos = maxSignSplitterPosition;
				}
			}
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			// Restores only after a first size is known and the integer-truncated size has
			// changed. For example, 400.4 to 400.9 does not trigger a restore.
			if (prevWidth > 0 && prevHeight > 0)
			{
				if((int)prevWidth != (int)width || (int)prevHeight != (int)height)
				{
					this.restoreSplittersPosition();
				}
			}

			base.OnSizeAllocated(width, height);
		}

		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			// Button and splitter widths are set before base.LayoutChildren runs; resetLayout then
			// places the children.
			this.showPdfButton.WidthRequest = width - padding*2;
			this.signSplitter.WidthRequest = width - padding*2;

			base.LayoutChildren(x, y, width, height);

			resetLayout(width, height);
		}

		private void resetLayout(double width, double height)
		{
			CustomLayout.LayoutMainView(this.ChildView);

			// Calls the base layoutOptionalView with zero sizes, which bypasses this class's
			// override and its height calculations.
			base.layoutOptionalView(0, 0);
		}

		protected override void allocateViews(double width, double height)
		{
			// The stored size lets UpdatePanesPosition lay out again with the same dimensions and
			// lets OnSizeAllocated detect real size changes.
			this.prevWidth = width;
			this.prevHeight = height;

			base.allocateViews(width, height);

			this.resetLayout(width, height);
		}

		/// <summary>
		/// The delta grows the pad when the splitter is below it and shrinks the pad when the
		/// splitter is above it. A move applies only if the new pad height and splitter position
		/// both stay within their minimum and maximum. Example: pad 200, delta 10, minimum 100,
		/// maximum 480 gives 210. The layout and the save run even when the move was rejected.
		/// </summary>
		public void UpdatePanesPosition(double pos, object bindingContext = null)
		{
			if (this.signPad.HeightRequest + pos >= this.signMinimumHeight &&
				signSplitterPos > 0 &&
				this.signSplitterPos + pos >= this.signMinimumHeight &&
				this.signPad.HeightRequest + pos <= this.maxAvaliableSignHeight &&
				this.signSplitterPos + pos <= this.maxSignSplitterPosition &&
				!this.optionalViewBottom)
			{
				this.signSplitterPos += pos;
				this.signPad.HeightRequest += pos;
			}

			if (this.signPad.HeightRequest - pos >= this.signMinimumHeight &&
				signSplitterPos > 0 &&
				signSplitterPos - pos >= this.signMinimumHeight &&
				this.signPad.HeightRequest - pos <= this.maxAvaliableSignHeight &&
				this.signSplitterPos - pos <= this.maxSignSplitterPosition &&
				this.optionalViewBottom)
			{
				this.signSplitterPos -= pos;
				this.signPad.HeightRequest -= pos;
			}

			this.allocateViews(this.prevWidth, this.prevHeight);

			this.rememberSplittersPosition();
		}

		private double getSplittersPosition(bool isMain)
		{
			// With isMain true the method returns 0 and reads no preference. This class only calls
			// it with false.
			if (isMain)
				return 0;

			ISystemMethods systemMethods = Xamarin.Forms.DependencyService.Get<ISystemMethods>();
			string orientation = systemMethods.OrientationPortrait ? portraitSign : landscapeSing;

			// A missing or unparsable value leaves result at 0, so the method falls through to
			// splitterInitialPos.
			double.TryParse(
				Preference.GetValue(
					Connection.ActiveConnection?.Name +
					orientation +
					signSplitterPositionValueName, null),
				out double result);

			double maxHeigt = systemMethods.ScreenHeight - (isMain ? this.signPad.HeightRequest : 0) - (OkCancelBar.OkCancelButtonsPosition == ViewPosition.Bottom ? okCancelBar.HeightRequest : 0);

			// A stored value counts only if it is strictly between 0 and the screen height, less
			// the OK/Cancel bar when that bar is at the bottom.
			if (result > 0 && result < maxHeigt)
			{
				return result;
			}

			return splitterInitialPos;
		}

		private void rememberSplittersPosition()
		{
			string name = Connection.ActiveConnection?.Name;
			string orientation = Xamarin.Forms.DependencyService.Get<ISystemMethods>().OrientationPortrait ? portraitSign : landscapeSing;

			// The negative sentinel is never saved. The key matches getSplittersPosition's, and a
			// null connection name joins as an empty string.
			if (this.signSplitterPos < 0)
				return;

			Preference.UpdateValue(
				name + orientation +
				signSplitterPositionValueName,
				this.signSplitterPos.ToString());
		}
	}
}
