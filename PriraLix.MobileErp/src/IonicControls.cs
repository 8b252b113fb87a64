/*
 * Small control subclasses used by pages. The hyperlink label opens its bindable Uri when tapped.
 * The page cell labels carry spans and text in bindable properties, and they stop raising measure
 * invalidations. The WebView subclass adds a shared, lazily built HTML sanitizer, reached through
 * a static method. That sanitizer widens the library defaults and keeps address-like tags it would
 * otherwise remove. The other classes give names, fixed styling or extra flags to Xamarin.Forms
 * controls.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    /// <summary>
    /// Label in link colour that opens Uri in the browser when tapped. An empty Uri does nothing.
    /// </summary>
    public class HyperLinkPopupLabel : PopupLabel
    {
        /// <summary>
        /// The tap command reads this value at tap time, so a Uri set or bound after construction
        /// is still the one opened.
        /// </summary>
        public static BindableProperty UriProperty =
    BindableProperty.Create(
        "Uri",
        typeof(string),
        typeof(HyperLinkPopupLabel),
        defaultValue: null,
        defaultValueCreator: null,
        defaultBindingMode: BindingMode.OneWay,
        propertyChanged: null
        );


        /// <summary>
        /// Null until the linkGesture getter is first read; after that the same recognizer is
        /// returned.
        /// </summary>
        private TapGestureRecognizer _linkGesture;


        /// <summary>
        /// The gesture is created lazily once and added here, so there is one tap recognizer per
        /// label.
        /// </summary>
        public HyperLinkPopupLabel():base(Color.FromHex("3366BB"))
        {
            GestureRecognizers.Add(linkGesture);
        }

        private TapGestureRecognizer linkGesture
        {
            get
            {
                if (_linkGesture == null)
                {
                    _linkGesture = new TapGestureRecognizer
                    {
                        Command = new Xamarin.Forms.Command(() =>
                        {
                            if (string.IsNullOrEmpty(Uri))
                                return;
                            // UriBuilder adds a default scheme to a bare host; a malformed string
                            // throws inside the tap command.
                            var builder = new UriBuilder(Uri);
                            App.OpenrUriInBrowser(builder.Uri);
                        })
                    };
                }
                return _linkGesture;
            }
        }
        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

    }
    public class PageCellTitleLabel : Xamarin.Forms.Label
    {
        public PageCellTitleLabel()
        {
        }

        public string SpannedText { get; set; }

        /// <summary>
        /// No change callback is registered, so setting FormattedSpans only stores the list;
        /// nothing in this class turns it into the label's text.
        /// </summary>
        public static BindableProperty FormattedSpansProperty =
    BindableProperty.Create(
        "FormattedSpans",
        typeof(List<SpanStyle>),
        typeof(PageCellTitleLabel),
        defaultValue: null,
        defaultValueCreator: null,
        defaultBindingMode: BindingMode.OneWay,
        propertyChanged: null
        );

        public List<SpanStyle> FormattedSpans
        {
            get { return (List<SpanStyle>)GetValue(FormattedSpansProperty); }
            set { SetValue(FormattedSpansProperty, value); }
        }



        /// <summary>
        /// Kept apart from the base Text property; setting LabelText does not change what the label
        /// draws.
        /// </summary>
        public static BindableProperty LabelTextProperty =
    BindableProperty.Create(
        "LabelText",
        typeof(string),
        typeof(PageCellTitleLabel),
        defaultValue: null,
        defaultValueCreator: null,
        defaultBindingMode: BindingMode.OneWay,
        propertyChanged: null
        );

        public string LabelText
        {
            get { return (string)GetValue(LabelTextProperty); }
            set { SetValue(LabelTextProperty, value); }
        }

        /// <summary>
        /// Overridden with an empty body and no base call, so measure invalidations are not raised
        /// by this label.
        /// </summary>
        protected override void InvalidateMeasure()
        {
        }


    }

    /// <summary>
    /// Inherits the empty InvalidateMeasure override, so value labels also raise no measure
    /// invalidations.
    /// </summary>
    public class PageCellValueLabel : PageCellTitleLabel
    {
        public PageCellValueLabel()
        {
            // In right-to-left mode, values align to the end side.
            HorizontalTextAlignment = Translate.RTL ? TextAlignment.End : TextAlignment.Start;
            VerticalTextAlignment = TextAlignment.Center;
            VerticalOptions = LayoutOptions.CenterAndExpand;
            TextColor = Theme.FieldTitleTextColor;
            FontFamily = Theme.DefaultFontFamily;
        }
    }

    public class PageSwitch : Switch
    {
        public PageSwitch()
        {
        }
    }

    /// <summary>
    /// Inside this namespace an unqualified Label names this class, which is why the other classes
    /// here spell out Xamarin.Forms.Label.
    /// </summary>
    public class Label : Xamarin.Forms.Label
    {

        /// <summary>
        /// The default is read from Translate.RTL once, when the static field initializes, so a
        /// later change of Translate.RTL does not change the default for new labels.
        /// </summary>
        public static BindableProperty IsRTLProperty =
    BindableProperty.Create(
        "IsRTL",
        typeof(bool),
        typeof(Label),
        defaultValue: Translate.RTL,
        defaultValueCreator: null,
        defaultBindingMode: BindingMode.OneWay,
        propertyChanged: null
        );

        public bool IsRTL
        {
            get { return (bool)GetValue(IsRTLProperty); }
            set { SetValue(IsRTLProperty, value); }
        }

    }

    public class TitlebarLabel : Xamarin.Forms.Label
    {

    }

    /// <summary>
    /// Inherits from TitlebarLabel and sets its own colour, font and sizing in the constructor.
    /// </summary>
    public class ErrorLabel : TitlebarLabel
    {
        public ErrorLabel()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalTextAlignment = TextAlignment.Center;
            TextColor = Theme.ToolbarTitleColor;
            FontFamily = Theme.DefaultFontFamily;
            // Text is 60% of the toolbar font; minimum height is 65% of the bar height.
            FontSize = ToolbarView.FontSize * 0.6;
            MinimumHeightRequest = ToolbarView.BarHeight * 0.65;
            VerticalOptions = LayoutOptions.FillAndExpand;
        }
    }

    public class ToolbarLabel : Xamarin.Forms.Label
    {
    }

    /// <summary>
    /// Like Label, this name hides Xamarin.Forms.WebView for unqualified use inside this namespace.
    /// </summary>
    public class WebView : Xamarin.Forms.WebView
    {
        public bool IsCCPayment { get; set; }

        private const String lessCharString = "<meta";
        private const String lessCharStringWithChar = "&lt;meta";
        /// <summary>
        /// Shared by every WebView instance; initSanitizer creates this and emailRegex together,
        /// the first time it runs.
        /// </summary>
        private static Ganss.Xss.HtmlSanitizer sanitizer;
        private static System.Text.RegularExpressions.Regex emailRegex;

        /// <summary>
        /// The sanitizer is shared and built on first use, then reused for every call.
        /// </summary>
        public static String SanitizeText(String html)
        {
            initSanitizer();
            return sanitizer.SanitizeDocument(html);
        }

        private static void initSanitizer()
        {
            if (sanitizer == null)
            {
                sanitizer = new Ganss.Xss.HtmlSanitizer();
                // Besides the library defaults, this allows class and content attributes, style
                // and meta tags, and mailto links.
                sanitizer.AllowedAttributes.Add("class");
                sanitizer.AllowedTags.Add("style");
                sanitizer.AllowedTags.Add("meta");
                sanitizer.AllowedAttributes.Add("content");
                sanitizer.AllowedSchemes.Add("mailto");
                sanitizer.RemovingTag += SanitizerRemovingTag;
                emailRegex = new System.Text.RegularExpressions.Regex(
                     "^([\\w\\.\\-]+)@([\\w\\-]+)((\\.(\\w){2,3})+)$");
            }
        }

        /// <summary>
        /// Raised for each tag the sanitizer is about to drop. Setting Cancel keeps the tag, so
        /// text in angle brackets that parses as an address-named tag survives sanitizing.
        /// </summary>
        private static void SanitizerRemovingTag(Object sender, Ganss.Xss.RemovingTagEventArgs e)
        {
            if (emailRegex != null)
            {
                var m = emailRegex.Match(e.Tag.TagName);
                if (m != null && m.Success)
                {
                    e.Cancel = true;
                }
            }
        }
    }

    public class ItemstackScrollView : ScrollView
    {
        /// <summary>
        /// Plain CLR flag with no bindable property and no logic in this class.
        /// </summary>
        public bool ScrollerVisible { get; set; }

    }

    public class Entry : Xamarin.Forms.Entry
    {
        /// <summary>
        /// The setter is internal, so only code in this assembly can change the flag.
        /// </summary>
        public bool IgnoreKeyboard { get; internal set; }
    }
}
