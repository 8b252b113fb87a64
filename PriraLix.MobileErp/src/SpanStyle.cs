/*
 * Builds one styled text run from an optional FontStyle plus theme defaults. The first-line flag
 * and search-match flag override the style's foreground and background colors.
 */
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class SpanStyle
    {
        public string Text { get; set; }
        public Color ForegroundColor { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public string FontFamily { get; set; }
        public Color BackgroundColor { get; set; }
        public bool DesignDisabledStyle { get; internal set; }
        public bool IsStrikethrough { get; private set; }

        public SpanStyle(FontStyle style, string text, bool isSearchMatch, bool firstLine)
        {
            Text = text;
            // Precedence for the text color: first line uses the theme's first-line color, then
            // the style's color, then the theme default when style is null.
            ForegroundColor = firstLine ? Theme.ListCellViewListLabelFirstLineTextColor : style != null ? style.FontColor : Theme.DefaultTextColor;
            FontAttributes = style != null ? style.FontAttributes : FontAttributes.None;
            IsStrikethrough = style != null ? style.IsStrikethrough : false;
            // An empty theme font family becomes null.
            FontFamily = !string.IsNullOrEmpty(Theme.DefaultFontFamily) ? Theme.DefaultFontFamily : null;

            // A search match overrides the style background. A null style gives a transparent
            // background.
            BackgroundColor = isSearchMatch ? Theme.SearchMatchedTextColor : (style != null ? style.BackGroundColor : Color.Transparent);
        }
    }
}
