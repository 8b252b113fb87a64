/*
 * Builds a scrollable information page from the keys in items, in their order. For each key it
 * adds a translated title label if a translation exists, then a value label bound to a view-model
 * property, then a gray separator unless the key is the last one. The credits title and its value
 * share one lazily built tap recognizer, which opens the credits page under a translated title.
 * Value labels on iOS get a fixed alignment from the RTL setting; on other platforms alignment is
 * bound through a converter.
 */
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace PriraLix.MobileErp
{

	public class AboutView : ContentPage
	{
		/// <summary>
		/// Opened by the licenseGesture command; the page title comes from translating
		/// licenseTitle.
		/// </summary>
		const String creditsURI = "https://www.priralix.example/credits.html";
		const int sidePadding = 10;
		String[] items = new String[] { "connection_name_label", "login_label", "company_name_label", "version_label", "last_sync_label", "credits_title_label", "copyright_label" };
		String licenseTitle = "license_title_label";
		double viewWidth { get; set; }

		public AboutView()
		{
			// The width is the screen width minus 20, which matches sidePadding of 10 on each
			// side.
			viewWidth = DependencyService.Get<ISystemMethods>().ScreenWidth - 20;
			ChildView = createView();
		}

		private View createView()
		{
			StackLayout body = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(sidePadding)
			};
			foreach (String s in items)
			{
				View t = getTitle(s);
				if (t != null)
				{
					// The credits title and its value label get the same recognizer instance, so
					// either one opens the credits page.
					if (s.Equals("credits_title_label"))
						t.GestureRecognizers.Add(licenseGesture);
					body.Children.Add(t);
				}

				View o = getText(s);
				if (o != null)
					body.Children.Add(o);

				// This compares by value with the last key, so no separator follows the final
				// entry.
				if (!s.Equals(items.Last()))
					body.Children.Add(getSeparator());
			}
			ScrollView result = new ScrollView()
			{
				Orientation = ScrollOrientation.Vertical,
				Padding = 0,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Content = body
			};
			return result;
		}

		private View getTitle(String s)
		{
			// When the lookup with false returns the key unchanged, the key counts as untranslated
			// and its title is left out (null).
			if (Translate.getTranslation(s, false).Equals(s))
				return null;
			Color labelColor = s.Equals("copyright_label") ? Theme.DefaultTextColor : Theme.MenuViewTextColor;
			return new AboutLabel() { WidthRequest = viewWidth, Text = Translate.getTranslation(s), TextColor = labelColor };
		}

		private View getText(String s)
		{
			AboutLabel label = new AboutLabel() { WidthRequest = viewWidth };
			String bindingPath = String.Empty;
			// An unmatched key returns null, so that entry gets only its title.
			switch (s)
			{
				case "connection_name_label":
					bindingPath = "ConnectionName";
					if (Device.RuntimePlatform == Device.iOS)
						label.FontSize /= 1.3;//On iOS connection name should have smaller font size since it can span over a multiple lines.
					break;
				case "login_label":
					bindingPath = "LoginName";
					break;
				case "version_label":
					bindingPath = "Version";
					break;
				case "last_sync_label":
					bindingPath = "LastSyncTime";
					break;
				case "credits_title_label":
					bindingPath = "CreditsLinkLabel";
					label.GestureRecognizers.Add(licenseGesture);
					break;
				case "company_name_label":
					bindingPath = "CompanyName";
					break;
				default:
					return null;
			}
			// The path resolves against the page's BindingContext, which is inherited by the
			// label.
			label.SetBinding(Label.TextProperty, bindingPath);
			if (Device.RuntimePlatform == Device.iOS)//On iOS the following uses crash the application
				label.HorizontalTextAlignment = Translate.RTL ? TextAlignment.End : TextAlignment.Start;
			else
				label.SetBinding(Label.HorizontalTextAlignmentProperty, bindingPath, converter: new MessageAlignmentConverter());
			return label;
		}

		private View getSeparator()
		{
			BoxView result = new BoxView();
			result.HeightRequest = 1;
			result.Color = Color.Gray;
			return result;
		}

		private TapGestureRecognizer _licenseGesture;
		private TapGestureRecognizer licenseGesture
		{
			get
			{
				// The recognizer is created on first use and reused afterwards, so both credits
				// labels share one command.
				if (_licenseGesture == null)
				{
					_licenseGesture = new TapGestureRecognizer()
					{
						Command = new Xamarin.Forms.Command(async () =>
						{
							await App.INSTANCE.OpenUri(creditsURI, Translate.getTranslation(licenseTitle), null, null, false);
						})
					};
				}
				return _licenseGesture;
			}
		}
	}

	public class AboutLabel : Label
	{
		public AboutLabel()
		{
			// The label sits on the start side for the current reading direction, right when RTL
			// and left otherwise.
			HorizontalOptions = Translate.RTL ? LayoutOptions.EndAndExpand : LayoutOptions.StartAndExpand;
			if (Device.RuntimePlatform == Device.iOS)//On iOS the following uses crash the application
				HorizontalTextAlignment = Translate.RTL ? TextAlignment.End : TextAlignment.Start;
			VerticalTextAlignment = TextAlignment.Center;
		}
	}
}
