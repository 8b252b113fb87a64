/*
 * Keeps a process-wide registry of the available themes and the one in use, and exposes the active
 * theme's colors, fonts and sizes as static pass-through properties. The static constructor
 * registers the built-in "sea" theme as DefaultTheme, adds each Themes table row that has a number
 * and a name as a DatabaseTheme, and then applies the name saved in preferences. Synced rows go
 * through SyncThemesTableInTransaction into the Themes, ThemeItems and ThemeIcons tables, and
 * SyncThemes then re-registers the keys. ChangeTheme or UpdateCurrentTheme builds a theme object
 * by key, validates it and swaps it in, then resets cached fonts and icon overrides and may
 * restart the app. currentTheme, prevThemeName and the font color cache are shared state that
 * these steps keep in step.
 */
using PriraLix.MobileErp.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public static class Theme
    {
        /// <summary>
        /// Preference key under which the applied theme name is stored; the static constructor
        /// reads it back at startup.
        /// </summary>
        internal const string themeKey = "ThemeKey";
        /// <summary>
        /// Number of entries in FontColors, which builds exactly eight strings.
        /// </summary>
        internal const int FontColorsLength = 8;
        internal const int MaxLogsForThemeDictionaryKeys = 5;

        /// <summary>
        /// Shared counter that ChangeTheme sets back to zero at the start of every call.
        /// </summary>
        internal static int logCounts;

        /// <summary>
        /// Expression-bodied, so the translation is looked up again on every read rather than
        /// cached.
        /// </summary>
        private static string defaultThemeTranslation => Translate.getTranslation("sea_theme_name");

        /// <summary>
        /// Maps a theme key, either "sea" or a ThemeNo from the Themes table, to the class that
        /// getThemeObject instantiates for it.
        /// </summary>
        private static Dictionary<string, Type> themeClassNames = new Dictionary<string, Type>();
        /// <summary>
        /// Maps the same keys to display names; ThemeNames and ThemeNamesTranslations enumerate
        /// this dictionary.
        /// </summary>
        private static Dictionary<string, string> themeClassNamesTranslation = new Dictionary<string, string>();
        private static BasicTheme currentTheme = null;

        /// <summary>
        /// Order matters: "sea" is registered before SyncThemes, so a database row keyed "sea"
        /// would replace it, and changeTheme runs last because it needs the filled registry.
        /// </summary>
        static Theme()
        {
            themeClassNames = new Dictionary<string, Type>();
            themeClassNamesTranslation = new Dictionary<string, string>();
            themeClassNames[defaultThemeName] = typeof(DefaultTheme);

            themeClassNamesTranslation = new Dictionary<string, string>();
            SetSeaThemeName();
            SyncThemes();
            // firstTime is true, so the value just read is not written back to preferences; an
            // unknown or invalid saved theme falls back to the default.
            changeTheme(Preference.GetValue(themeKey), true);
        }

        /// <summary>
        /// Copies the current translation into the registry; calling it again refreshes the stored
        /// display name of the built-in theme.
        /// </summary>
        internal static void SetSeaThemeName()
        {
            themeClassNamesTranslation[defaultThemeName] = defaultThemeTranslation;
        }

        public static BasicTheme CurrentTheme
        {
            // Lazily installs the default theme, so the pass-through properties below never read a
            // null theme.
            get
            {
                if (currentTheme == null)
                    setDefault();
                return currentTheme;
            }
            // Null assignments are ignored and the existing theme is kept.
            private set
            {
                if (value != null)
                    if (value != null)
                        currentTheme = value;
            }
        }


        /// <summary>
        /// Upserts synced theme rows and reports whether the theme in use may be affected, so the
        /// caller can decide whether to reapply it.
        /// </summary>
        internal static bool SyncThemesTableInTransaction(SyncData sd)
        {
            // Each table is looked up by name and may be absent; a missing table skips its part of
            // the upsert and its checks below.
            Table themesTable = sd?.Tables?.FirstOrDefault(t => themeTableName.Equals(t?.Name));
            Table themeItemsTable = sd?.Tables?.FirstOrDefault(t => themeItemsTableName.Equals(t?.Name));
            Table themeIconsTable = sd?.Tables?.FirstOrDefault(t => themeIconsTableName.Equals(t?.Name));

            // All three upserts run in one transaction, so colors, icons and theme headers are
            // committed together or not at all.
            Database.RunInTransaction(() =>
            {
                if (themesTable != null)
                    foreach (var row in themesTable.Rows)
                        Database.ExecuteNonQuery(
                            "insert or replace into \"Themes\" (\"ThemeNo\", \"ThemeName\", \"ColorNo\") values(?,?,?)", row["ThemeNo"], row["ThemeName"], row["ColorNo"]);

                // Server column ElementNo is stored as Name and HexColor as Value.
                if (themeItemsTable != null)
                    foreach (var row in themeItemsTable.Rows)
                        Database.ExecuteNonQuery(
                            "insert or replace into \"ThemeItems\" (\"FatherKey\", \"Name\", \"Value\") values(?,?,?)", row["FatherKey"], row["ElementNo"], row["HexColor"]);

                // IconName is stored as Name and Text as Value; getAllIconsForTheme reads these
                // pairs back by FatherKey.
                if (themeIconsTable != null)
                    foreach (var row in themeIconsTable.Rows)
                        Database.ExecuteNonQuery(
                            "insert or replace into \"ThemeIcons\" (\"FatherKey\", \"Name\", \"Value\") values(?,?,?)", row["FatherKey"], row["IconName"], row["Text"]);
            });
            // Runs after the commit so newly synced theme numbers become selectable straight away.
            SyncThemes();

            // With no theme recorded, the sync is treated as affecting the current theme.
            if (string.IsNullOrEmpty(prevThemeName))
                return true;

            // A theme item, theme header or icon row whose key equals the current theme name means
            // it changed; for example, with prevThemeName "005", a ThemeItems row with FatherKey
            // "005" returns true.
            if (themeItemsTable?.Rows.Any(r => prevThemeName.Equals(r["FatherKey"])) == true)
                return true;

            if (themesTable?.Rows?.Count > 0 && themesTable?.Rows?.Any(row => prevThemeName.Equals(row["ThemeNo"])) == true)
                return true;

            if (themeIconsTable?.Rows?.Count > 0)
                return themeIconsTable?.Rows?.Any(row => prevThemeName.Equals(row["FatherKey"])) == true;

            return false;
        }

        /// <summary>
        /// Additive only: keys are added or their display names overwritten, but a theme that
        /// disappears from the table stays registered.
        /// </summary>
        public static void SyncThemes()
        {
            var themesResult = Database.ExecuteQuery($"select ThemeNo, ThemeName from Themes", typeof(string), typeof(string));
            foreach (var row in themesResult)
                if (row != null)
                {
                    // Rows with a null or empty number or name are skipped, so they can never be
                    // selected.
                    if (!string.IsNullOrEmpty(row[0] as string) && !string.IsNullOrEmpty(row[1] as string))
                    {
                        var key = row[0] as string;
                        themeClassNames[key] = typeof(DatabaseTheme);
                        themeClassNamesTranslation[key] = row[1] as string;
                    }
                }
        }

        /// <summary>
        /// Numeric alias that getThemeObject maps to the built-in "sea" key.
        /// </summary>
        private const string defaultThemeNameNumber = "001";
        private const string defaultThemeName = "sea";
        private const string themeTableName = "Themes";
        private const string themeItemsTableName = "ThemeItems";
        private const string themeIconsTableName = "ThemeIcons";
        /// <summary>
        /// Name last applied, stored exactly as the caller passed it (it may be the "001" alias),
        /// and read again by UpdateCurrentTheme and CurrentThemeName.
        /// </summary>
        private static string prevThemeName;

        /// <summary>
        /// Reapplies the recorded theme without restarting the app, then reloads its icon overrides
        /// from ThemeIcons.
        /// </summary>
        public static async Task UpdateCurrentTheme()
        {
            await ChangeTheme(prevThemeName, false);
            resetIcons(prevThemeName);
        }

        /// <summary>
        /// Validates the requested theme before applying it; with forceUpdate the app restarts, or
        /// opens the connections page when no valid connection exists.
        /// </summary>
        public static async Task ChangeTheme(string name, bool forceUpdate = true)
        {
            logCounts = 0;
            BasicTheme theme = getThemeObject(name);

            // An unknown name yields a null theme and an empty field here, so it passes on to
            // changeTheme, which keeps the current theme.
            string errField = theme is DatabaseTheme ? (theme as DatabaseTheme).GetErrorFieldName() : string.Empty;

            if (!string.IsNullOrEmpty(errField))
            {
                // The message is formatted with the theme's display name and the name of the field
                // that failed validation.
                await App.INSTANCE.ShowErrorAndWait(string.Format(Translate.getTranslation("not_valid_theme"), ThemeNameByID(name), errField), true);

                // On an invalid theme with forceUpdate, the app restarts on the default theme;
                // without it nothing changes.
                if (forceUpdate)
                {
                    setDefault();
                    await App.Restart();
                }
                return;
            }

            changeTheme(name, false, forceUpdate);
            // Clears font caches after the swap so styles are rebuilt from the new theme.
            resetFonts();
            if (forceUpdate)
                if (Connection.IsActiveAndValid)
                    await App.Restart();
                else
                {
                    App.INSTANCE.ResetNavigation = true;
                    await App.INSTANCE.NavigateTo<ConnectionsViewModel>();
                }
        }

        public static string CurrentThemeName => prevThemeName;

        /// <summary>
        /// Applies a theme by key and returns whether the active theme was set; it persists the
        /// name and resets fonts only when firstTime is false.
        /// </summary>
        internal static bool changeTheme(string name, bool firstTime = false, bool forceUpdate = false)
        {
            bool retVal = false;
            var theme = getThemeObject(name);
            if (theme != null)
            {
                // A DatabaseTheme counts as valid only when GetErrorFieldName returns null or
                // empty; other theme types always count as valid.
                bool validDatabase = theme is DatabaseTheme ? string.IsNullOrEmpty((theme as DatabaseTheme).GetErrorFieldName()) : true;

                // Always true, so any valid theme replaces the current one.
                bool makeDefault = true;
                
                if(!validDatabase)
                {
                    // At startup the default is installed so the app has a theme; later calls keep
                    // the existing one and return false.
                    if (firstTime)
                        setDefault();
                    retVal = firstTime;
                }
                else if (currentTheme == null || makeDefault)
                {
                    currentTheme = theme;
                    // On Android the native side also gets the new base color index.
                    if (Device.RuntimePlatform == Device.Android)
                        DependencyService.Get<IDesignManager>().ChangeTheme(theme.BaseColorIndex);

                    prevThemeName = name;
                    retVal = true;
                }
            }
            else
            {
                // An unknown name replaces nothing, except when no theme exists yet, in which case
                // the default is installed.
                if (currentTheme == null)
                {
                    setDefault();
                    retVal = true;
                }
            }

            // Skipped at startup because the name came from preferences and no font caches exist
            // yet.
            if (retVal && !firstTime)
            {
                resetFonts();
                Preference.UpdateValue(themeKey, prevThemeName);
            }

            if (retVal)
                resetIcons(name);
            return retVal;
        }

        /// <summary>
        /// Clears all icon overrides and then applies the ones stored for this theme; an empty name
        /// passes null.
        /// </summary>
        private static void resetIcons(string name)
        {
            SystemIcons.Reset();
            SystemIcons.ChangeIcons(getAllIconsForTheme(name));
        }

        /// <summary>
        /// Returns icon-name to value pairs for the theme; a repeated Name keeps the last row read.
        /// </summary>
        private static Dictionary<string, string> getAllIconsForTheme(string themeName)
        {
            if (string.IsNullOrEmpty(themeName))
                return null;

            Dictionary<string, string> retVal = new Dictionary<string, string>();
            var resultIcons = Database.ExecuteQuery($"select Name, Value from ThemeIcons where FatherKey = ?", themeName, typeof(string), typeof(string));
            foreach (var row in resultIcons)
            {
                if (row != null)
                {
                    // Rows with an empty name or value are ignored.
                    if (!string.IsNullOrEmpty(row[0] as string) && !string.IsNullOrEmpty(row[1] as string))
                        retVal[row[0] as string] = row[1] as string;
                }
            }
            return retVal;
        }


        /// <summary>
        /// Resolves a name to a new theme instance, or null; for example "001" becomes "sea", which
        /// creates a DefaultTheme.
        /// </summary>
        private static BasicTheme getThemeObject(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            if (defaultThemeNameNumber.Equals(name))
                name = defaultThemeName;

            // When the name is not a registered key but has a translation entry, that entry's
            // value is used as the key.
            if (!themeClassNames.ContainsKey(name) && themeClassNamesTranslation.ContainsKey(name))
            {
                name = themeClassNamesTranslation[name];
            }
            if (themeClassNames.ContainsKey(name))
            {
                // Creates a fresh instance on every call, so each theme change starts from a newly
                // built object.
                var retVal = Activator.CreateInstance(themeClassNames[name]) as BasicTheme;
                // A DatabaseTheme whose Init fails for this key is treated as unknown.
                if (retVal is DatabaseTheme && !(retVal as DatabaseTheme).Init(name))
                    return null;

                return retVal;
            }

            return null;
        }

        /// <summary>
        /// Installs the built-in theme in memory and on Android sets the native base color to index
        /// 0; it does not save the preference or reset icons.
        /// </summary>
        private static void setDefault()
        {
            prevThemeName = defaultThemeName;
            currentTheme = new DefaultTheme();
            resetFonts();
            if (Device.RuntimePlatform == Device.Android)
                DependencyService.Get<IDesignManager>().ChangeTheme(0);
        }

        internal static void resetFonts()
        {
            try
            {
                // Dropping the cache makes FontColors rebuild its first entry from the new theme's
                // field title color.
                _fontColors = null;
                FontStyle.ResetFonts();
                DependencyService.Get<ILabelRendererFonts>();
                DependencyService.Get<ILabelRendererFonts>()?.ResetFontSizes();
                DependencyService.Get<IListCellResourceCleaner>()?.CleanResources();
            }
            catch (Exception ex)
            {
                // Failures in the font and renderer resets are logged and not rethrown, so a theme
                // change continues past them.
                Logger.AddErrorToLog(ex, false);
            }
        }

        /// <summary>
        /// Keys and values of one dictionary enumerate in matching order, so these two sequences
        /// line up entry by entry.
        /// </summary>
        public static IEnumerable<string> ThemeNames => themeClassNamesTranslation.Keys;

        public static IEnumerable<string> ThemeNamesTranslations => themeClassNamesTranslation.Values;

        /// <summary>
        /// Returns the display name for a theme key, or an empty string when the key is not
        /// registered.
        /// </summary>
        public static string ThemeNameByID(string id)
        {
            if (themeClassNamesTranslation?.ContainsKey(id) == true)
                return themeClassNamesTranslation[id];

            return string.Empty;
        }

        /// <summary>
        /// Each pass-through reads CurrentTheme, so the first read installs the default theme if
        /// none is set.
        /// </summary>
        public static Color DefaultTextColor => CurrentTheme.DefaultTextColor;
        public static string DefaultFontFamily => CurrentTheme.DefaultFontFamily;
        public static Color DefaultBgColor => CurrentTheme.DefaultBgColor;
        public static int BaseColorIndex => CurrentTheme.BaseColorIndex;
        public static IEnumerable<string> IconButtonBackgrounds => CurrentTheme.IconButtonBackgrounds;

        public static string IconButtonDefaultPressedBackgroundColor => CurrentTheme.IconButtonDefaultPressedBackgroundColor;
        public static string IconButtonDefaultTintColor => CurrentTheme.IconButtonDefaultTintColor;
        public static Color IconButtonDefaultTextColor => CurrentTheme.IconButtonDefaultTextColor;
        public static Color OkButtonColor => CurrentTheme.OkButtonColor;
        public static Color CancelButtonColor => CurrentTheme.CancelButtonColor;
        public static Color PrevLineButtonColor => CurrentTheme.PrevLineButtonColor;
        public static Color NextLineButtonColor => CurrentTheme.NextLineButtonColor;
        public static Color NewLineButtonColor => CurrentTheme.NewLineButtonColor;
        public static Color OkLineButtonColor => CurrentTheme.OkLineButtonColor;
        public static Color CancelLineButtonColor => CurrentTheme.CancelLineButtonColor;

        public static Color OkCancelButtonFontColor => CurrentTheme.OkCancelButtonFontColor;
        public static string OkCancelButtonTintColor => CurrentTheme.OkCancelButtonTintColor;
        public static Color ToolbarTitleColor => CurrentTheme.ToolbarTitleColor;
        public static string ToolbarButtonTintColorStr => CurrentTheme.ToolbarButtonTintColorStr;
        public static string ToolbarBackgroundColorStr => CurrentTheme.ToolbarBackgroundColorStr;
        public static Color ToolbarBackgroundColor => CurrentTheme.ToolbarBackgroundColor;
        public static double ToolbarIconScale => CurrentTheme.ToolbarIconScale;
        public static double ToolbarButtonScale => CurrentTheme.ToolbarButtonScale;

        public static Color FieldTitleTextColor => CurrentTheme.FieldTitleTextColor;
        public static Color FieldValueTextColor => CurrentTheme.FieldValueTextColor;
        public static Color SignaturePadBgColor => CurrentTheme.SignaturePadBgColor;
        public static Color SignaturePadBorderColor => CurrentTheme.SignaturePadBorderColor;
        public static Color SignatureColor => CurrentTheme.SignatureColor;
        public static Color ListSeparatorColor => CurrentTheme.ListSeparatorColor;
        public static string MenuViewTextColorStr => CurrentTheme.MenuViewTextColorStr;
        public static Color MenuViewTextColor => CurrentTheme.MenuViewTextColor;
        public static Color NewRecordNotificationBackgroundColor => CurrentTheme.NewRecordNotificationBackgroundColor;
        public static string PageWrnIconColorStr => CurrentTheme.PageWrnIconColorStr;
        public static int PageWrnIconSize => CurrentTheme.PageWrnIconSize;
        public static Color OkCancelBorderColor => CurrentTheme.OkCancelBorderColor;

        public static PageFieldFormats DefaultPageFormat => CurrentTheme.DefaultPageFormat;
        public static string FieldValueDefaultFontColor => CurrentTheme.FieldValueDefaultFontColor;

        public static string ExpandButtonTintColor => CurrentTheme.ExpandButtonTintColor;

        public static Color CardColor => CurrentTheme.CardColor;
        public static Color CardColorInsertPending => CurrentTheme.CardColorInsertPending;
        public static Color CardColorUpdatePending => CurrentTheme.CardColorUpdatePending;
        public static Color CardColorError => CurrentTheme.CardColorError;
        public static Color CardColorProcessing => CurrentTheme.CardColorProcessing;

        public static string CellIconsTintColor => CurrentTheme.CellIconsTintColor;

        public static Color ListCellViewListLabelFirstLineTextColor => CurrentTheme.ListCellViewListLabelFirstLineTextColor;

        public static Color ListCellViewGridBackgroundColor => CurrentTheme.ListCellViewGridBackgroundColor;

        public static Color SeparatorColor => CurrentTheme.SeparatorColor;

        public static Color SearchMatchedTextColor => CurrentTheme.SearchMatchedTextColor;


        public static double ListCellViewFontSize => CurrentTheme.ListCellViewFontSize;

        public static double ListCellViewFirstLineHeightSize => CurrentTheme.ListCellViewFirstLineHeightSize;

        public static int ListCellIconSize => CurrentTheme.ListCellIconSize;

        private static string[] _fontColors = null;
        public static string[] FontColors
        {
            // Cached until resetFonts clears it; entries are six-digit hex strings without a
            // leading "#".
            get
            {
                if (_fontColors == null)
                {
                    // Only the first entry follows the theme; the other seven are fixed.
                    _fontColors = new[] {ConvertToHex(FieldTitleTextColor), "297ad5", "000000", "ad51c9",
                                                        "ff0000", "ffffff", "40cefe", "64A892"};
                }
                return _fontColors;
            }
        }

        public static double ListCardWidthScale => CurrentTheme.ListCardWidthScale;
        public static double ListCellViewLineHeightSize => CurrentTheme.ListCellViewLineHeightSize;
        public static double ListTextScale => CurrentTheme.ListTextScale;
        public static double ListFirstLineTextScale => CurrentTheme.ListFirstLineTextScale;
        public static double ListRowScale => CurrentTheme.ListRowScale;
        public static double ListInnerPadding => CurrentTheme.ListInnerPadding;
        public static double CardIconsScale => CurrentTheme.CardIconsScale;
        public static int ListBorderWidth => CurrentTheme.ListBorderWidth;

        public static FontStyle DefaultIconFontStyle => CurrentTheme.DefaultIconFontStyle;

        public static string ListCellSvgImageTintColor => CurrentTheme.ListCellSvgImageTintColor;
        public static Color SelectedCellBackgroundColor => CurrentTheme.SelectedCellBackgroundColor;
        public static Color ListTilesCardColor => CurrentTheme.ListTilesCardColor;
        public static string ListTilesCellIconsTintColor => CurrentTheme.ListTilesCellIconsTintColor;
        public static Color SearchBackgroundColor => CurrentTheme.SearchBackgroundColor;
        public static Color CellBorderColor => CurrentTheme.CellBorderColor;
        public static Color CellBorderColorHighlighted => CurrentTheme.CellBorderColorHighlighted;
        /// <summary>
        /// Extension that scales each 0–1 component to 0–255, truncates it, and writes RRGGBB in
        /// upper case with alpha dropped; for example R=1, G=0.5, B=0 gives 255, 127 and 0, which
        /// is "FF7F00".
        /// </summary>
        public static string ConvertToHex(this Color c)
        {
            return ((int)(c.R * 255)).ToString("X2") + ((int)(c.G * 255)).ToString("X2") + ((int)(c.B * 255)).ToString("X2");
        }

        public static FontStyle DefaultTextFontStyle => CurrentTheme.DefaultTextFontStyle;
        public static FontStyle DefaultTitleFontStyle => CurrentTheme.DefaultTitleFontStyle;

        private static Color[] _backgroundColors = null;
        public static Color[] BackgroundColors
        {
            // Built once and never cleared, so unlike FontColors these colors do not change with
            // the theme; the first entry is transparent.
            get
            {
                if (_backgroundColors == null)
                    _backgroundColors = new[] { Color.Transparent, Color.FromHex("ffff00"),
                    Color.FromHex("66ff00"), Color.FromHex("ff66cc"), Color.FromHex("ff9955")};
                return _backgroundColors;
            }
        }

        public static Color ReadOnlyBackgroundColor => CurrentTheme.ReadOnlyBackgroundColor;
        public static Color PopupSeparatorColor => CurrentTheme.PopupSeparatorColor;
        public static Color PopupColor => CurrentTheme.PopupColor;
        public static Color PopupTextColor => CurrentTheme.PopupTextColor;
        public static Color PopupBackgroundColor => CurrentTheme.PopupBackgroundColor;
        public static string PopupIconColorStr => CurrentTheme.PopupIconColorStr;
        public static string PageIconColorStr => CurrentTheme.PageIconColorStr;
        public static Color PopupTitleColor => CurrentTheme.PopupTitleColor;
        public static Color PopupContentBackgroundColor => CurrentTheme.PopupContentBackgroundColor;
        public static string PopupPressedTintColorStr => CurrentTheme.PopupPressedTintColorStr;
        public static Color PopupDialogTitleBackgroundColor => CurrentTheme.PopupDialogTitleBackgroundColor;
        public static Color FilterTitleBackground => CurrentTheme.FilterTitleBackground;

        public static Color SwipeIconsBackground => CurrentTheme.SwipeIconsBackground;
        public static string SwipeTintColor => CurrentTheme.SwipeTintColor;

        public static Color SwitchCheckedThumb => CurrentTheme.SwitchCheckedThumb;
        public static Color SwitchCheckedTracker => CurrentTheme.SwitchCheckedTracker;
        public static Color SwitchUnCheckedThumb => CurrentTheme.SwitchUnCheckedThumb;
        public static Color SwitchUnCheckedTracker => CurrentTheme.SwitchUnCheckedTracker;

        public static Color FloatingButtonBackgroundColor => CurrentTheme.FloatingButtonBackgroundColor;
        public static string FloatingButtonTintColorStr => CurrentTheme.FloatingButtonTintColorStr;
    }
}
