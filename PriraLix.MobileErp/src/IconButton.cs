/*
 * Extends the Xamarin.Forms Button with bindable icon name, size, position and tint, and a
 * background picked by index from the theme. The icon text is looked up from IconName and cached;
 * changing IconName clears that cache. AddSvgTransform can store a scaled copy of an SVG icon,
 * which then takes precedence in IconText. The button also handles long clicks according to its
 * binding context and icon name, and runs scale animations for clicks and blinks. SvgExtensions
 * and two small subclasses complete the file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using AngleSharp;
using PriraLix.MobileErp.Models;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
	public class IconButton : Button
	{
		/// <summary>
		/// When false, AnimateClick returns without animating.
		/// </summary>
		public bool ClickAnimationEnabled { get; set; } = true;
		public const string DisabledButtonBackgroundTint = "ececec";
        /// <summary>
        /// A hex string without '#', used as both tint and text colour for items valid only in
        /// debug mode.
        /// </summary>
        public const string DisabledSwipeButtonBackgroundTint = "bcbcbc";
        public const double ButtonMultiplier = 0.8;

		/// <summary>
		/// Corner radius is always zero, Android gets a padding of 5, and UWP and WPF get a
		/// transparent background.
		/// </summary>
		public IconButton() : base()
		{
			CornerRadius = 0;
			if (Device.RuntimePlatform == Device.Android)
			{
				Padding = 5;
			}
			if (Device.RuntimePlatform == "UWP" || Device.RuntimePlatform == "WPF")
			{						
				ImageSource = string.Empty;
				BackgroundColor = Color.Transparent;
			}
		}

		public bool SingleLineText { get; set; }

		public bool PushIconUp { get; set; }
		public bool PushCircleUp { get; set; }

		/// <summary>
		/// For example, IconSize 24 gives a PaddingFromTop of 6 when PushIconUp is set and 16
		/// otherwise.
		/// </summary>
		public double PaddingDivider => PushIconUp ? 4 : 1.5;
		public double PaddingFromTop => IconSize / PaddingDivider;

		public static BindableProperty IconPositionProperty =
			BindableProperty.Create("IconPosition", typeof(IconPosition), typeof(IconButton), IconPosition.Top, propertyChanged: null);

		public IconPosition IconPosition
		{
			get => (IconPosition)GetValue(IconPositionProperty);
			set
			{
				// Equal values are not written, so no change notification is raised for them.
				if (IconPosition != value)
				{
					SetValue(IconPositionProperty, value);
				}
			}
		}

		public static BindableProperty IconTextProperty =
			BindableProperty.Create("IconText", typeof(string), typeof(IconButton), null, propertyChanged: null);

		string _iconText;
		/// <summary>
		/// A system icon is resolved through ConnectionsViewModel; any other name is tried on the
		/// active connection, falling back to SystemIcons.GetIcon when that yields null or no valid
		/// connection exists. A null result is not cached and is recomputed on the next read.
		/// </summary>
		string iconOrigText => _iconText ?? (_iconText = SystemIcons.IsSystemIcon(IconName) ?
			ConnectionsViewModel.GetIconText(IconName) :
			(Connection.IsActiveAndValid ? Connection.ActiveConnection.GetIconText(IconName) : null) ?? SystemIcons.GetIcon(IconName));

		string _iconTextWithTransform;
		/// <summary>
		/// A transformed SVG from AddSvgTransform wins over the plain looked-up icon.
		/// </summary>
		public string IconText => _iconTextWithTransform ?? iconOrigText;

		public bool IsSvg => IconText.IsSvg();

		public static BindableProperty IconNameProperty =
			BindableProperty.Create("IconName", typeof(string), typeof(IconButton), null, propertyChanged: IconNameChanged);

		public string IconName
		{
			get => (string)GetValue(IconNameProperty);
			set
			{
				// Null is always written; other values only when they differ from the current
				// name.
				if (value == null || !value.Equals(IconName))
				{
					SetValue(IconNameProperty, value);
				}
			}
		}

		/// <summary>
		/// Clears the cached icon text and raises a change for IconText, so anything bound to it
		/// reads the new icon.
		/// </summary>
		static void IconNameChanged(BindableObject obj, object o, object n)
		{
			(obj as IconButton)._iconText = null;
			(obj as IconButton).OnPropertyChanged(IconTextProperty.PropertyName);
		}

		public static BindableProperty TintColorProperty =
			BindableProperty.Create("TintColor", typeof(string), typeof(IconButton), null, propertyChanged: null);

		public string TintColor
		{
			get => (string)GetValue(TintColorProperty);
			set
			{
				if (value == null || !value.Equals(TintColor))
				{
					SetValue(TintColorProperty, value);
				}
			}
		}

		public virtual async Task OnLongClick() => await longClickAction();

		/// <summary>
		/// Tries the cases in order: a Connection context opens its connection menu, and design
		/// mode opens the design menu for the CommandLink. Then magicWand in the design app opens
		/// the entity's system page unless the current page is in edit mode. doubleCheck updates
		/// the record bound to the grandparent. Every other listed icon deletes the record's db
		/// search.
		/// </summary>
		async Task longClickAction()
		{
			if (BindingContext is Connection conn)
			{
				CheckNetworkSettings.ShowMenuForConnection(conn);
			}
			else if (isDesignMode())
			{
				runDesignModeForCommandType(BindingContext as CommandLink);
			}
			else if ("dbsearch".Equals(IconName) || "doubleCheck".Equals(IconName) || "magicWand".Equals(IconName))
			{
				if (App.IsDesignApp && "magicWand".Equals(IconName))
				{
					var vm = App.INSTANCE.CurrentViewModel;
					if (vm is PageViewModel pv && pv.IsEditMode) return;
					PriraLix.MobileErp.Command.NavigateToSysEntity(vm?.Entity);
				}
				else if ("doubleCheck".Equals(IconName))
				{
					var rec_listCell = (Parent?.Parent?.BindingContext as ListRecord);
					if (rec_listCell != null) rec_listCell.UpdateNewStatus(false, true);
				}
				else
				{
					// The record comes from a ListField's Parent, or from the context itself when
					// that is a Record.
					Record rec = (BindingContext as ListField)?.Parent ?? (BindingContext as Record);
					if (rec != null) await rec?.dbSearchDelete();
				}
			}
		}

		/// <summary>
		/// Walks up to the nearest ListCell or ContentPage and prefers the ListCell's view model
		/// over the page's.
		/// </summary>
		void runDesignModeForCommandType(CommandLink cmd)
		{
			Element e = Parent;
			while (e != null && !(e is PriraLix.MobileErp.ListCell || e is ContentPage)) e = e.Parent;
			var p = (e as PriraLix.MobileErp.ListCell)?.getBindingContext ?? (e as ContentPage)?.BindingContext as BaseViewModel;
			p?.DesignShowMenuForCommand(cmd);
		}

		/// <summary>
		/// Uses the same ancestor walk and returns false when the app is not the design app or no
		/// such ancestor exists.
		/// </summary>
		bool isDesignMode()
		{
			if (!App.IsDesignApp) return false;
			Element e = Parent;
			while (e != null && !(e is PriraLix.MobileErp.ListCell || e is ContentPage)) e = e.Parent;
			var lc = (e as ListCell);
			if (lc != null) return lc.getBindingContext?.DesignModeEnabled ?? false;
			var p = (e as ContentPage)?.BindingContext as BaseViewModel;
			if (p != null) return p.DesignModeEnabled;
			return false;
		}

		/// <summary>
		/// Does nothing here; subclasses may override it.
		/// </summary>
		public virtual void OnClicked(){ }

		public static BindableProperty ToolTipProperty =
			BindableProperty.Create("ToolTip", typeof(string), typeof(IconButton), null, propertyChanged: null);

		public string ToolTip
		{
			get => (string)GetValue(ToolTipProperty);
			set => SetValue(ToolTipProperty, value);
		}

		public static BindableProperty PressedBackgroundColorProperty =
			BindableProperty.Create("PressedBackgroundColor", typeof(string), typeof(IconButton), null, propertyChanged: null);

		public string PressedBackgroundColor
		{
			get => (string)GetValue(PressedBackgroundColorProperty);
			set => SetValue(PressedBackgroundColorProperty, value);
		}

		public static BindableProperty IconSizeProperty =
			BindableProperty.Create("IconSize", typeof(int), typeof(IconButton), 0, propertyChanged: null);

		public int IconSize
		{
			get => (int)GetValue(IconSizeProperty);
			set
			{
				if (IconSize != value)
				{
					SetValue(IconSizeProperty, value);
				}
			}
		}

		/// <summary>
		/// The default of -1 lies outside the theme list, so setting it gives a transparent
		/// background.
		/// </summary>
		public static BindableProperty BackgroundIndexProperty =
			BindableProperty.Create("BackgroundIndex", typeof(int), typeof(IconButton),
			-1, BindingMode.OneWay, null,
			BackgroundIndexChanged);

		public int BackgroundIndex
		{
			get => (int)GetValue(BackgroundIndexProperty);
			set => SetValue(BackgroundIndexProperty, value);
		}

		public static BindableProperty TextLinesToHideIconProperty =
			BindableProperty.Create("TextLinesToHideIcon", typeof(int), typeof(IconButton), 0, propertyChanged: null);

		public int TextLinesToHideIcon
		{
			get => (int)GetValue(TextLinesToHideIconProperty);
			set => SetValue(TextLinesToHideIconProperty, value);
		}	

		public static BindableProperty IsBlinkingProperty =
			BindableProperty.Create("IsBlinking", typeof(bool), typeof(IconButton), false, propertyChanged: null);

		public bool IsBlinking
		{
			get => (bool)GetValue(IsBlinkingProperty);
			set => SetValue(IsBlinkingProperty, value);
		}	

		public void Blink()
		{
			IsBlinking = true;
			// Returning false stops the timer after its one run, so the flag is cleared once after
			// one second.
			Device.StartTimer(TimeSpan.FromSeconds(1), () =>
			{
				IsBlinking = false;
				return false;
			});
		}

		/// <summary>
		/// Debug-only items are greyed out. CommandLinks from STORED_PROCEDURE upward, except
		/// SYSTEM_ENTITY, get placeholders when their menu icon or title is empty. Their icon
		/// becomes "file_unknown" if Icon is empty, and their text becomes "unknown" if Title is
		/// empty and the link is neither a favorites button nor primary.
		/// </summary>
		protected override void OnBindingContextChanged()
		{
			if ((BindingContext as ICommandMenuItem)?.ValidForDebugModeOnly ?? false)
			{
				TintColor = DisabledSwipeButtonBackgroundTint;
				TextColor = Color.FromHex(DisabledSwipeButtonBackgroundTint);
			}
			var linkType = (BindingContext as CommandLink);
			if (linkType != null && linkType.LinkType >= CommandLinkType.STORED_PROCEDURE
				&& linkType.LinkType != CommandLinkType.SYSTEM_ENTITY)
			{
				if (string.IsNullOrEmpty(linkType.MenuItemIcon) ||
				string.IsNullOrEmpty(linkType.MenuItemTitle))
				{
					if (string.IsNullOrEmpty(linkType.Icon))
						IconName = "file_unknown";
					if (string.IsNullOrEmpty(linkType.Title) &&
						linkType.LinkType != CommandLinkType.FAVORITES_BUTTON && linkType.IsPrimary == false)
						Text = "unknown";
				}
			}
			base.OnBindingContextChanged();
		}

		/// <summary>
		/// Binds to the menu-item members of the context; with iconOnly the Text binding is
		/// skipped.
		/// </summary>
		public void SetDefaultBindings(bool iconOnly = false)
		{
			if(iconOnly == false)
				this.SetBinding(Button.TextProperty, "MenuItemTitle");
			this.SetBinding(IconNameProperty, "MenuItemIcon");
			this.SetBinding(Button.CommandProperty, "MenuItemCommand");
			this.SetBinding(Button.CommandParameterProperty, "MenuItemCommandParameter");
			this.SetBinding(ToolTipProperty, "ReasonForNotDisplaying");
		}

		static void BackgroundIndexChanged(BindableObject obj, object o, object n)
		{
			var subject = (obj as IconButton);
			if (!(n is int)) Logger.AddMessageToLog("IconButton BackgroundIndexChanged received not int value");
			// A non-int value is logged and treated as index 0. For example, 0 picks the first
			// theme background, while -1 or any index past the end gives transparent.
			int ni = n is int ? (int)n : 0;
			if (ni >= 0 && ni < Theme.IconButtonBackgrounds.Count())
			{
				subject.BackgroundColor = Color.FromHex(Theme.IconButtonBackgrounds.ElementAt(ni));
			}
			else subject.BackgroundColor = Color.Transparent;
		}

		public void AddSvgTransform()
		{
			// For example, IconSize 24 and WidthRequest 48 give a ratio of 0.5.
			double ratio = IconSize / WidthRequest;
			_iconTextWithTransform = addSvgTransform(iconOrigText, ratio);
		}

		/// <summary>
		/// Wraps everything between the opening svg tag and &lt;/svg&gt; in a group that scales by
		/// ratio and shifts by half the viewBox width times (1 - ratio) on both axes, so the shrunk
		/// drawing stays centred. For example, viewBox "0 0 24 24" with ratio 0.5 yields matrix(0.5
		/// 0 0 0.5 6 6). The input is returned unchanged when any tag, the viewBox or its width is
		/// missing.
		/// </summary>
		string addSvgTransform(string svgString, double ratio)
		{
			StringBuilder sb = new StringBuilder();
			int outerClosingTag = svgString.IndexOf("<svg ");
			if (outerClosingTag < 0) return svgString;
			outerClosingTag = svgString.IndexOf(">", outerClosingTag);
			if (outerClosingTag < 0) return svgString;
			outerClosingTag += 1;
			var outerTag = svgString.Substring(0, outerClosingTag);
			sb.Append(outerTag);
			int viewBoxIndex = outerTag.IndexOf("viewbox=\"", StringComparison.CurrentCultureIgnoreCase);
			if (viewBoxIndex < 0) return svgString;
			// Nine characters skip 'viewbox="'; the third space-separated token is the width,
			// which leaves the closing quote on the fourth token harmless.
			var viewBoxSplits = outerTag.Substring(viewBoxIndex + 9).Split(' ');
			if (viewBoxSplits.Length < 4) return svgString;
			if (!double.TryParse(viewBoxSplits[2], NumberStyles.Any, CultureInfo.InvariantCulture, out double viewBoxWidth))
				return svgString;
			sb.Append(string.Format(CultureInfo.InvariantCulture,
				"<g transform='matrix({0} 0 0 {0} {1} {1})'>", ratio, viewBoxWidth / 2 * (1 - ratio)));
			var closingTag = svgString.IndexOf("</svg>", outerClosingTag);
			if(closingTag<0) return svgString;
			sb.Append(svgString.Substring(outerClosingTag, closingTag - outerClosingTag));
			sb.Append("</g>");
			sb.Append(svgString.Substring(closingTag));
			return sb.ToString();
		}

		protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
		{
			// When both requests are positive they are returned exactly, whatever the constraints.
			if (WidthRequest > 0 && HeightRequest > 0)
				return new SizeRequest(new Size(WidthRequest, HeightRequest));
			return base.OnMeasure(widthConstraint, heightConstraint);
		}

		public virtual bool EmptyIconAndOnSide => SystemIcons.EmptyIcon(IconText) &&
			(this.IconPosition != IconPosition.Top && this.IconPosition != IconPosition.Bottom);

		internal virtual void DisposeButton()
		{
			// Dropping the context and command releases the button's references to them.
			BindingContext = null;
			Command = null;
			CommandParameter = null;
		}

		/// <summary>
		/// direct animation methods
		/// </summary>

		public async Task AnimateBlink()
		{
			// Runs two pulses, each growing to 1.3 over 250 ms in the pressed colour and then
			// shrinking back with the original tint.
			const uint delay = 250;
			const double scaleTo = 1.3;
			string transformColor = Theme.IconButtonDefaultPressedBackgroundColor;
			var color = TintColor;
			await scaleInAndOut(scaleTo, delay, transformColor, color);
			await scaleInAndOut(scaleTo, delay, transformColor, color);
		}

		/// <summary>
		/// The tint still switches even when a ScaleTo already running makes a scale step be
		/// skipped.
		/// </summary>
		async Task scaleInAndOut(double scaleTo, uint delay, string transformColor, string color)
		{
			TintColor = transformColor;
			if (!this.AnimationIsRunning("ScaleTo"))
				await this.ScaleTo(scaleTo, delay, Easing.CubicOut);
			TintColor = color;
			if (!this.AnimationIsRunning("ScaleTo"))
				await this.ScaleTo(1, delay, Easing.CubicIn);
		}

		public async Task AnimateClick()
		{
			if (!ClickAnimationEnabled) return;
			const uint delay = 50;
			const double scaleTo = 0.95;			
			// Any exception from the 50 ms shrink to 0.95 and back is swallowed.
			try
			{								
				if (!this.AnimationIsRunning("ScaleTo"))
					await this.ScaleTo(scaleTo, delay, Easing.CubicOut);				
				if (!this.AnimationIsRunning("ScaleTo"))
					await this.ScaleTo(1, delay, Easing.CubicIn);
			}
			catch (Exception)
			{

			}
		}

		public void EnableWithDelay()
		{
			// The wait runs off the UI thread, and IsEnabled is then set back on the main thread
			// after 350 ms.
			Task.Run(async () =>
			{
				await Task.Delay(350);
				Device.BeginInvokeOnMainThread(() => IsEnabled = true);
			});
		}

		public static void ExecuteCommandAndHidePopup(IconButton button)
		{
			// Command and parameter are captured before the popup is removed. A null button still
			// removes the popup but runs nothing.
			ICommand command = button?.Command;
			object param = button?.CommandParameter;
			App.INSTANCE.RemovePopup();
			if (command == null) return;
			command.Execute(param);
		}
	}

	public static class SvgExtensions
	{
		/// <summary>
		/// Only the start of the text is checked, for "&lt;svg" or "&lt;?xml".
		/// </summary>
		public static bool IsSvg(this string text) => 
			text.StartsWith("<svg") || text.StartsWith("<?xml");
	}

    public class PaddedIconButton : IconButton
    {
		public PaddedIconButton() : base()
		{ 
			ManualPadding = 0;
			// Zeroes the padding that the base constructor sets on Android.
			Padding = 0;
		}
		public double ManualPadding { get; set; }
    }

    public class FormattedIconButton : IconButton, IIconWithText
    {
		public static BindableProperty FormattedTextProperty =
			BindableProperty.Create("FormattedText", typeof(List<SpanStyle>), typeof(FormattedIconButton),
			null, BindingMode.OneWay, null, propChanged);

		static void propChanged(BindableObject bindable, object oldValue, object newValue) { }

		public List<SpanStyle> FormattedText
		{
			get => (List<SpanStyle>)GetValue(FormattedTextProperty);
			set => SetValue(FormattedTextProperty, value);
		}

		public static BindableProperty TextToDrawProperty =
			BindableProperty.Create("TextToDraw", typeof(string), typeof(MenuButton),
			null, BindingMode.OneWay);

		public string TextToDraw
		{
			get => (string)GetValue(TextToDrawProperty);
			set => SetValue(TextToDrawProperty, value);
		}

		/// <summary>
		/// Always false for formatted buttons, whatever the icon and position.
		/// </summary>
		public override bool EmptyIconAndOnSide => false;
    }
}
