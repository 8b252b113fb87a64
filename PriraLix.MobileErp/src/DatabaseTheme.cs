/*
 * Loads a named color theme from the local database and exposes it as typed properties. Init reads
 * every name/value row of the theme, puts rows whose names start with the icon-button prefix into
 * an ordered background list and the rest into a dictionary, then reads the base color index. Each
 * color property looks itself up by its own member name, may try fallback names, and otherwise
 * returns a built-in default while logging the miss through a counter shared with the Theme class.
 * Init must return true before any lookup property or GetErrorFieldName is read; sizes and fonts
 * are fixed values or derived from toolbar measurements.
 */
using PriraLix.MobileErp.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    /// <summary>
    /// Nothing is loaded lazily: every lookup property reads the dictionary and background list
    /// that Init fills, so they have no values to work with until Init has succeeded.
    /// </summary>
    public class DatabaseTheme : BasicTheme
    {
        /// <summary>
        /// Maps theme item names to their raw color strings. It stays null until Init succeeds and
        /// is replaced on each successful Init.
        /// </summary>
        private Dictionary<string, string> nameValueDictionary;
        /// <summary>
        /// Theme items whose names begin with this prefix become entries of IconButtonBackgrounds,
        /// and GetErrorFieldName reports bad entries as this prefix plus their list position.
        /// </summary>
        private const string buttonBackgroundListStart = "IconButtonBackground";
        /// <summary>
        /// Used only to name the theme in log messages. Init sets it before querying, so it holds
        /// the name even when loading fails.
        /// </summary>
        private string nameOfTheme;
        /// <summary>
        /// With CallerMemberName and no argument, this returns the name of the calling member.
        /// Inside a getter that is the property's name, for example "DefaultTextColor", so theme
        /// item names in the database must match property names exactly.
        /// </summary>
        private static string getPropName([System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            return name;
        }
        /// <summary>
        /// Returns false and logs a message when the theme has no items, leaving earlier state
        /// untouched; returns true after rebuilding the dictionary, the background list and the
        /// base color index.
        /// </summary>
        public bool Init(string themeName)
        {
            nameOfTheme = themeName;
            // Each row is an array with the item name at index 0 and its value at index 1, both
            // requested as strings. The theme name is the query parameter.
            var items = Database.ExecuteQuery(@"select ""Name"", ""Value"" from ""ThemeItems""
                where FatherKey = ?", themeName, typeof(string), typeof(string)).ToList();
            if (items == null || items.Count == 0)
            {
                Logger.AddMessageToLog("ThemeItems of theme '" + themeName + "' are empty ");
                return false;
            }
            nameValueDictionary = new Dictionary<string, string>();
            // A row counts as a button background only when its name is a string with the prefix.
            // The backgrounds keep the order of the query result; the numeric suffix in the name
            // does not sort them.
            var btnBackground = items.Where(p => (p[0] is string) && (p[0] as string).StartsWith(buttonBackgroundListStart)).ToList();
            // Except removes exactly the background rows, so the two groups together cover every
            // row.
            var normalItems = items.Except(btnBackground);
            foreach (var nItem in normalItems)
            {
                // Indexer assignment means a duplicate name keeps the value of the last row seen.
                nameValueDictionary[nItem[0] as string] = nItem[1] as string;
            }
            List<string> bgs = new List<string>();
            foreach (var btnBg in btnBackground)
            {
                bgs.Add(btnBg[1] as string);
            }
            IconButtonBackgrounds = bgs;

            // Runs last, after the items are loaded, and uses the same theme name as the key into
            // the Themes table.
            setBaseColorIndex(themeName);

            return true;
        }
        private void setBaseColorIndex(string themeName)
        {
            // Stays 0 when the query gives no row, the value is not a string, or it does not
            // parse. For example "3" gives 3, while "abc" or "9" give 0.
            int colorNo = 0;
            int.TryParse(Database.ExecuteQuery(@"select ""ColorNo"" from ""Themes""
                where ThemeNo = ?", themeName, typeof(string), typeof(string))?.FirstOrDefault()?[0] as string, out colorNo);
            // Only indexes 0 to 7 are accepted.
            if (colorNo < 0 || colorNo >= 8)
            {
                colorNo = 0; //this is a default value
            }
            BaseColorIndex = colorNo;
        }
        /// <summary>
        /// Returns an empty string when every value is present and parses as hex. Otherwise it
        /// returns the name of the last bad entry found; because backgrounds are checked after the
        /// dictionary, a bad background outranks a bad named item.
        /// </summary>
        public string GetErrorFieldName()
        {
            var errorFieldNames = string.Empty;
            foreach (var item in nameValueDictionary)
            {
                // Entries where both name and value are empty are ignored. Entries where only one
                // is empty are reported.
                if (!string.IsNullOrEmpty(item.Key) || !string.IsNullOrEmpty(item.Value))
                {
                    if (string.IsNullOrEmpty(item.Key) || string.IsNullOrEmpty(item.Value) || !checkHex(item.Value))
                    {
                        errorFieldNames = item.Key;
                    }
                }
            }
            // Position in IconButtonBackgrounds, used to build the reported name. For example, a
            // bad third background is reported as "IconButtonBackground2".
            int i = 0;
            foreach (var item in IconButtonBackgrounds)
            {
                if (string.IsNullOrEmpty(item) || !checkHex(item))
                {
                    errorFieldNames = buttonBackgroundListStart + i.ToString();
                }
                i++;
            }
            return errorFieldNames;
        }

        /// <summary>
        /// A value is valid exactly when Color.FromHex returns without throwing; the parsed color
        /// is discarded.
        /// </summary>
        private bool checkHex(string hex)
        {
            try
            {
                Color.FromHex(hex);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Looks up the string overload with an empty default, so a missing or empty value yields
        /// defaultColor. A found value is converted with Color.FromHex and is not validated here.
        /// </summary>
        private Color getValueFromDictionary(string propName, Color defaultColor, string[] prevValues = null)
        {
            // Passing string.Empty as the default picks the string overload. Because the
            // defaultColor argument was already evaluated by the caller, a default such as
            // IconButtonBackgrounds.ElementAt(3) needs that many backgrounds even when the theme
            // supplies the property.
            var val = getValueFromDictionary(propName, string.Empty, prevValues);
            if (!string.IsNullOrEmpty(val))
            {
                return Color.FromHex(val);
            }
            return defaultColor;
        }

        /// <summary>
        /// Resolution order is propName, then each name in prevValues in array order, then
        /// defaultTint. An empty string counts as missing at every step. For example,
        /// PrevLineButtonColor tries "PrevLineButtonColor", then "PrevButtonColor", then its
        /// background default.
        /// </summary>
        private string getValueFromDictionary(string propName, string defaultTint, string[] prevValues = null)
        {
            string tintVal = string.Empty;
            if (nameValueDictionary.TryGetValue(propName, out tintVal) && !string.IsNullOrEmpty(tintVal))
            {
                return tintVal;
            }
            if (prevValues != null)
            {
                foreach (var prevVal in prevValues)
                {
                    if (nameValueDictionary.TryGetValue(prevVal, out tintVal) && !string.IsNullOrEmpty(tintVal))
                    {
                        return tintVal;
                    }
                }
            }
            // Only the primary name is logged, and only after every fallback has also missed.
            logNotFoundProperty(propName);

            return defaultTint;
        }

        /// <summary>
        /// Theme.logCounts is a static counter shared by every theme instance. Counts 0 to 5 each
        /// log one property message, so six messages appear in total. At count 6 a single summary
        /// notice is logged and the count moves to 7. From then on nothing is logged.
        /// </summary>
        private void logNotFoundProperty(string propName)
        {
            if (Theme.logCounts > 5)
            {
                if (Theme.logCounts == 6)
                {
                    Logger.AddMessageToLog("Notice: The theme: " + nameOfTheme + " is invalid. Please check all values are correct.");
                    Theme.logCounts++;
                }
                return;
            }
            Logger.AddMessageToLog("The theme: " + nameOfTheme + " has invalid property " + propName);
            Theme.logCounts++;
        }

        public Color DefaultTextColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Black);
            }
        }

        public Color DefaultBgColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Transparent);
            }
        }

        /// <summary>
        /// Set by Init through setBaseColorIndex, so after a successful Init it is always between 0
        /// and 7.
        /// </summary>
        public int BaseColorIndex
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the raw value strings of the prefixed theme items in query order. The button color
        /// properties below use it by position for their defaults.
        /// </summary>
        public IEnumerable<string> IconButtonBackgrounds
        {
            get;
            set;
        }
        public string IconButtonDefaultPressedBackgroundColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), "ffffff");
            }
        }
        public string IconButtonDefaultTintColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), "ffffff");
            }
        }
        public Color IconButtonDefaultTextColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Black);
            }
        }
        /// <summary>
        /// The default uses background index 3, so IconButtonBackgrounds must hold at least four
        /// entries when this is read, or ElementAt throws.
        /// </summary>
        public Color OkButtonColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.FromHex(IconButtonBackgrounds.ElementAt(3)));
            }
        }
        public Color CancelButtonColor
        {
            get
            {
                // Index 7 requires at least eight background entries for the default to be
                // computed.
                return getValueFromDictionary(getPropName(), Color.FromHex(IconButtonBackgrounds.ElementAt(7)));
            }
        }
        public Color PrevLineButtonColor
        {
            get
            {
                // Older name "PrevButtonColor" is tried before falling back to background index 6.
                return getValueFromDictionary(getPropName(), Color.FromHex(IconButtonBackgrounds.ElementAt(6)), new[] { "PrevButtonColor" });
            }
        }
        public Color NextLineButtonColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.FromHex(IconButtonBackgrounds.ElementAt(4)), new[] { "NextButtonColor" });
            }
        }
        public Color NewLineButtonColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.FromHex(IconButtonBackgrounds.ElementAt(5)), new[] { "NewButtonColor" });
            }
        }
        /// <summary>
        /// Falls back first to the theme's "OkButtonColor" item, then to the same background index
        /// 3 that OkButtonColor uses.
        /// </summary>
        public Color OkLineButtonColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.FromHex(IconButtonBackgrounds.ElementAt(3)), new[] { "OkButtonColor" });
            }
        }
        public Color CancelLineButtonColor
        {
            get
            {
                // Background index 4 is also the default of NextLineButtonColor, so both share a
                // color when neither name is set.
                return getValueFromDictionary(getPropName(), Color.FromHex(IconButtonBackgrounds.ElementAt(4)), new[] { "CancelButtonColor" });
            }
        }
        public Color OkCancelButtonFontColor
        {
            get
            {
                // The default is another theme property. When neither name is present, both
                // IconButtonDefaultTextColor and this property log a miss, so one read uses up two
                // counts of the shared log counter.
                return getValueFromDictionary(getPropName(), IconButtonDefaultTextColor);
            }
        }
        public string OkCancelButtonTintColor
        {
            get
            {
                // Chained like OkCancelButtonFontColor: it falls back to
                // IconButtonDefaultTintColor, which itself falls back to "ffffff".
                return getValueFromDictionary(getPropName(), IconButtonDefaultTintColor);
            }
        }
        public Color ToolbarTitleColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Black);
            }
        }
        public string ToolbarButtonTintColorStr
        {
            get
            {
                // The string properties return raw theme values, such as a hex string or "ffffff"
                // by default. They are not validated here, so callers convert them as needed.
                return getValueFromDictionary(getPropName(), "ffffff");
            }
        }
        public string ToolbarBackgroundColorStr
        {
            get
            {
                return getValueFromDictionary(getPropName(), "ffffff");
            }
        }
        public Color FieldTitleTextColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Black);
            }
        }
        public Color FieldValueTextColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Black);
            }
        }

        public Color SignaturePadBgColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Transparent);
            }
        }

        public Color SignaturePadBorderColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Transparent);
            }
        }

        public Color SignatureColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Black);
            }
        }
        public Color ListSeparatorColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Transparent);
            }
        }
        public string MenuViewTextColorStr
        {
            get
            {
                return getValueFromDictionary(getPropName(), "ffffff");
            }
        }
        public Color NewRecordNotificationBackgroundColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.FromHex("0b7dda"));
            }
        }
        public string PageWrnIconColorStr
        {
            get
            {
                return getValueFromDictionary(getPropName(), "ffffff");
            }
        }
        public Color OkCancelButtonColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Transparent);
            }
        }
        public Color OkCancelBorderColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Transparent);
            }
        }
        public string FieldValueDefaultFontColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), "ffffff");
            }
        }
        public string ExpandButtonTintColor
        {
            get
            {
                // Chained default: a missing value gives whatever ToolbarBackgroundColorStr
                // resolves to, including its own logged miss.
                return getValueFromDictionary(getPropName(), ToolbarBackgroundColorStr);
            }
        }
        public Color ListBackgroundColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Transparent);
            }
        }
        public Color CardColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Transparent);
            }
        }
        public Color CardColorInsertPending
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.FromHex("6206d3"));
            }
        }
        public Color CardColorUpdatePending
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.FromHex("6206d3"));
            }
        }
        public Color CardColorError
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.FromHex("ff9801"));
            }
        }
        public Color CardColorProcessing
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Olive);
            }
        }
        public string CellIconsTintColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), "ffffff");
            }
        }
        public Color ListCellViewListLabelFirstLineTextColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Black);
            }
        }
        public Color ListCellViewGridBackgroundColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Transparent);
            }
        }
        public Color SeparatorColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Transparent);
            }
        }
        public Color SearchMatchedTextColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Black);
            }
        }
        public string ListCellSvgImageTintColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), "ffffff");
            }
        }
        public Color SelectedCellBackgroundColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.LightBlue);
            }
        }
        public Color ListTilesCardColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Transparent);
            }
        }
        public string ListTilesCellIconsTintColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), "ffffff");
            }
        }
        public Color SearchBackgroundColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Transparent);
            }
        }
        public Color CellBorderColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Transparent);
            }
        }
        public Color CellBorderColorHighlighted
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Transparent);
            }
        }
        public Color ReadOnlyBackgroundColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Transparent);
            }
        }
        public Color PopupSeparatorColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Transparent);
            }
        }
        public Color PopupColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Transparent);
            }
        }
        public Color PopupTextColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Black);
            }
        }
        public string PopupIconColorStr
        {
            get
            {
                return getValueFromDictionary(getPropName(), "ffffff");
            }
        }
        public string PageIconColorStr
        {
            get
            {
                return getValueFromDictionary(getPropName(), "ffffff");
            }
        }
        public Color PopupTitleColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Black);
            }
        }
        public Color PopupContentBackgroundColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Transparent);
            }
        }
        public string PopupPressedTintColorStr
        {
            get
            {
                return getValueFromDictionary(getPropName(), "ffffff");
            }
        }
        public Color PopupDialogTitleBackgroundColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Transparent);
            }
        }
        public Color FilterTitleBackground
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Transparent);
            }
        }
        public Color SwipeIconsBackground
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Transparent);
            }
        }
        public string SwipeTintColor
        {
            get
            {
                // The cast selects the string overload, so a missing value gives null rather than
                // a hex string.
                return getValueFromDictionary(getPropName(), (string)null);
            }
        }
        public Color SwitchCheckedThumb
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Transparent);
            }
        }
        public Color SwitchCheckedTracker
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Transparent);
            }
        }
        public Color SwitchUnCheckedThumb
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Transparent);
            }
        }
        public Color SwitchUnCheckedTracker
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Transparent);
            }
        }

        public Color FloatingButtonBackgroundColor
        {
            get
            {
                return getValueFromDictionary(getPropName(), Color.Transparent);
            }
        }
        public string FloatingButtonTintColorStr
        {
            get
            {
                return getValueFromDictionary(getPropName(), "ffffff");
            }
        }
        public string DefaultFontFamily
        {
            get
            {
                // Android and any unlisted platform return null, which leaves font family
                // selection to the platform default.
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        return "Arial";
                    case Device.Android:
                        return null;
                    case Device.UWP:
                    case Device.WPF:
                        return "Segoe UI";
                    default:
                        return null;
                }
            }
        }

        public Color ToolbarBackgroundColor
        {
            get
            {
                // Converts the string property with Color.FromHex, so the toolbar color follows
                // the same lookup and "ffffff" default.
                return Color.FromHex(ToolbarBackgroundColorStr);
            }
        }

        public double ToolbarIconScale
        {
            get
            {
                return 0.6;
            }
        }

        public double ToolbarButtonScale
        {
            get
            {
                return 0.8;
            }
        }

        public Color MenuViewTextColor
        {
            get
            {
                return Color.FromHex(MenuViewTextColorStr);
            }
        }

        public int PageWrnIconSize
        {
            get
            {
                // The cast truncates toward zero, so a font size of 17.8 gives 17.
                return (int)ToolbarView.FontSize;
            }
        }

        public PageFieldFormats DefaultPageFormat
        {
            get
            {
                return PageFieldFormats.Column;
            }
        }
        public double ListCellViewFontSize
        {
            get
            {
                // Scales with the toolbar height. For example, a BarHeight of 60 gives a font size
                // of 20.
                return ToolbarView.BarHeight / 3;
            }
        }
        public double ListCellViewFirstLineHeightSize
        {
            get
            {
                // With ListRowScale at 0.7, a BarHeight of 60 gives a first line height of 42.
                return ToolbarView.BarHeight * ListRowScale;
            }
        }

        public int ListCellIconSize
        {
            get
            {
                // Truncated list font size, so a font size of 20.0 gives an icon size of 20.
                return (int)ListCellViewFontSize;
            }
        }
        public double ListCardWidthScale
        {
            get
            {
                return 0.95;//width of list cell card will be %95 of listview's width
            }
        }
        public double ListCellViewLineHeightSize
        {
            get
            {
                // Applies ListRowScale a second time, giving BarHeight times 0.49. For example, a
                // BarHeight of 60 gives 29.4.
                return (ListCellViewFirstLineHeightSize) * ListRowScale;
            }
        }

        public FontStyle DefaultTextFontStyle
        {
            get
            {
                return FontStyle.DefaultTextFontStyle;
            }
        }

        public FontStyle DefaultTitleFontStyle
        {
            get
            {
                return FontStyle.DefaultTitleFontStyle;
            }
        }

        public double ListTextScale
        {
            get
            {
                return 0.65;
            }
        }

        public double ListFirstLineTextScale
        {
            get
            {
                return 0.5;
            }
        }

        public double ListRowScale
        {
            get
            {
                return 0.7;
            }
        }

        public double ListInnerPadding
        {
            get
            {
                return 4;
            }
        }

        public double CardIconsScale
        {
            get
            {
                return 0.7;//icons are smaller than text
            }
        }
        public int ListBorderWidth
        {
            get
            {
                return 2;
            }
        }

        public FontStyle DefaultIconFontStyle
        {
            get
            {
                return FontStyle.DefaultIconFontStyle;
            }
        }

        public Color PopupBackgroundColor
        {
            get
            {
                // A gray with red, green and blue each at 0.2 and alpha 0.3, all on the 0 to 1
                // scale.
                return new Color(.2, .2, .2, .3);
            }
        }
    }
}
