/*
 * Describes a text style (colour, bold, italic, strikethrough, background) and resolves named
 * styles from the active connection's font dictionary. The default title, icon and text styles are
 * built lazily from Theme values and cached in static fields. ResetFonts clears those caches, so
 * the next access rebuilds each style from the current theme. When no explicit colour was set,
 * colours fall back to theme palettes selected by index.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public class FontStyle
    {
        private const int backgroundsStartIndex = 10;
        /// <summary>
        /// Holds the theme's background palette as read when the class is initialized.
        /// </summary>
        private static Color[] backgroundColors = Theme.BackgroundColors;

        public static FontStyle RedFont { get; set; } = new FontStyle { FontColor = Color.Red };

        public FontStyle() { FontStyleName = ""; }

        public static FontStyle GetFontStyleByKey(string key)
        {
            // A null key is looked up as an empty string. An unknown key shows an error and
            // returns the theme's default text style.
            if (key == null)
                key = string.Empty;
            if (!Connection.ActiveConnection.FontsDictionary.Keys.Contains(key))
            {
                App.INSTANCE.ShowError("Trying to get non existing FontStyle name: " + key + ".\n Please check your fontstyle names.");
                return Theme.DefaultTextFontStyle;
            }
            return Connection.ActiveConnection.FontsDictionary[key];
        }

        private static FontStyle _defaultTitleFontStyle;
        public static FontStyle DefaultTitleFontStyle => _defaultTitleFontStyle ?? (_defaultTitleFontStyle = new FontStyle
        {
            FontColor = Theme.FieldTitleTextColor
        });

        private static FontStyle _defaultIconFontStyle;
        public static FontStyle DefaultIconFontStyle => _defaultIconFontStyle ?? (_defaultIconFontStyle = new FontStyle
        {
            FontColor = Color.FromHex("ffffff")
        });

        private static FontStyle _defaultTextFontStyle;
        public static FontStyle DefaultTextFontStyle => _defaultTextFontStyle ?? (_defaultTextFontStyle = new FontStyle
        {
            FontColor = Color.FromHex(Theme.FieldValueDefaultFontColor)
        });

        Color? _fontColor = null;
        public Color FontColor
        {
            // An explicitly set colour wins. Otherwise the colour comes from the theme's font
            // palette at FontColorIndex.
            get => _fontColor ?? Color.FromHex(Theme.FontColors[FontColorIndex]);
            set => _fontColor = value;
        }

        public int FontColorIndex { get; set; }

        public bool IsBold { get; set; }

        public bool IsItalic { get; set; }

        public bool IsStrikethrough { get; set; }

        public string FontStyleName { get; set; }

        private int _backGroundColorIndex = 0;

        public int BackGroundColorIndex
        {
            get => _backGroundColorIndex;
            set
            {
                // Positive indices are shifted down by nine, so 10 maps to palette entry 1 and 12
                // to entry 3. Zero and negative values map to entry 0.
                if (value > 0)
                    value -= (backgroundsStartIndex - 1);
                else
                    value = 0;
                _backGroundColorIndex = value;
                BackGroundColor = backgroundColors[value];
            }
        }

        Color? _backGrounfColor = null;

        public Color BackGroundColor
        {
            // Only whether a colour was ever assigned matters here. If one was, the colour is read
            // from the palette at the stored index, otherwise from entry 0.
            get => _backGrounfColor.HasValue ? backgroundColors[BackGroundColorIndex] : backgroundColors[0];
            set => _backGrounfColor = value;
        }

        public FontAttributes FontAttributes
        {
            get
            {
                var res = IsItalic ? FontAttributes.Italic : FontAttributes.None;
                // Bold and italic combine as flags, so both set gives Bold | Italic. Strikethrough
                // is not included.
                return res | (IsBold ? Xamarin.Forms.FontAttributes.Bold : Xamarin.Forms.FontAttributes.None);
            }
        }

        public static void ResetFonts()
        {
            _defaultTitleFontStyle = null;
            _defaultIconFontStyle = null;
            _defaultTextFontStyle = null;
        }

    }
}
