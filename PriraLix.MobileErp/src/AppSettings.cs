/*
 * Keeps a static cache of app-wide settings read from the AppSettings table. Entries are keyed by
 * setting number and tied to the preference keys and translation labels collected from the
 * settings screens' command links. Init first builds that number-to-key map, then calls
 * UpdateSettings. UpdateSettings reseeds built-in defaults, snapshots stored preference keys,
 * loads each table row through addToDictionary and then applies language and theme values. Callers
 * query the cache by preference key, and a cached value overrides the user only when it is
 * restricted or the user never set that key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriraLix.MobileErp.Models;

namespace PriraLix.MobileErp
{
    internal static class AppSettings
    {
        public const string TableName = "AppSettings";
        private const string restrictedLabel = "restricted_app_settings";
        private const string selectAllQuery = "select SettingNum, Value, RestrictUserChange from AppSettings";
        /// <summary>
        /// Setting number to cached row. It is cleared only when the table is missing, so rows from
        /// an earlier load stay until a later row with the same number overwrites them.
        /// </summary>
        private static Dictionary<int, SettingInfo> settings = new Dictionary<int, SettingInfo>();
        /// <summary>
        /// Snapshot of Preference keys, taken on each UpdateSettings before rows are loaded;
        /// KeyWasSet consults it alongside the live preferences.
        /// </summary>
        private static List<string> existingKeys;
                
        /// <summary>
        /// Setting number to (preference key, translation label), built once by
        /// initPreferenceCodes. Table rows whose number is not in this map are dropped.
        /// </summary>
        private static Dictionary<int, (string key, string translation)> preferenceCodes;
                
        /// <summary>
        /// Order matters: in addToDictionary indexes 0 and 1 pick the view mode, and the last two
        /// entries pick cell counts 2 and 3.
        /// </summary>
        private static List<string> imageStates = new List<string> { nameof(GalleryViewMode.NoImage),
                                                                     nameof(GalleryViewMode.ImageOnSide),
                                                                     nameof(GalleryViewMode.ImageUp),
                                                                     "TwoImagesUp",
                                                                     "ThreeImagesUp"};
        private const int paramsNumber = 3;
        private const int galleryState = 69;
        private const int cellsNumber = 70;
        private const int shareReportNumber = 80;
        /// <summary>
        /// A default struct: Key and Value are null, Restricted is false and IsEmpty is true.
        /// </summary>
        private static SettingInfo emptyInfo = default(SettingInfo);

        public static void Init()
        {
            initPreferenceCodes();
            UpdateSettings(resetIfChanged: true);
        }

        public static bool HasAppSettings => BaseTable.TableExists(TableName);

        public static string RestrictedMessage => Translate.getTranslation(restrictedLabel);
        
        public static bool CanShareReports 
        {
            get 
            {
                // Missing only before the first load or after the table was found absent, because
                // addMissingCodes otherwise seeds this entry.
                if(!settings.ContainsKey(shareReportNumber))
                {
                    return false;
                }
                // The stored flag is inverted: "1" makes checkBoolValue true and blocks sharing,
                // while the seeded default "0" allows it.
                return !checkBoolValue(settings[shareReportNumber].Value);
            }
        }

        /// <summary>
        /// Only text that parses to the number 1 counts as true: "1" or "01" give true, while "2",
        /// "true", empty or null give false.
        /// </summary>
        internal static bool checkBoolValue(string s)
        {
            if(long.TryParse(s, out long i))
            {
                return i == 1;
            }
            return false;
        }

        public static void UpdateSettings(Connection c = null, bool resetIfChanged = false)
        {
            // An explicit connection wins; otherwise the active one is used if valid, and with
            // neither the cache is left untouched.
            var connection = c ?? (Connection.IsActiveAndValid ? Connection.ActiveConnection : null);

            if (connection == null)
                return;

            if (!HasAppSettings)
            {
                // With no table, CanShareReports turns false and every key lookup returns the
                // empty info.
                settings.Clear();
                return;
            }

            App.ResetValues();            
            // Defaults go in before the rows so that settings absent from the table still resolve,
            // and a later row replaces its default.
            addMissingCodes();
            existingKeys = Preference.GetAllKeys();            
            // The three column types must match selectAllQuery's order. A null result loads
            // nothing, but changed values are still applied below.
            var lines = connection.ExecuteQuery(selectAllQuery, typeof(int), typeof(string), typeof(string))?.ToList();
            if(lines != null) foreach(var line in lines)
                {
                    addToDictionary(line);
                }
            applyChangedParams(resetIfChanged);
        }

        internal static SettingInfo GetValueForKey(string key)
        {
            if (preferenceCodes == null)
                return emptyInfo;

            // A reverse lookup; if no entry matches, the number is 0. Only positive numbers and
            // the fixed codes are ever stored, so a miss yields emptyInfo.
            var code = preferenceCodes.FirstOrDefault(c => c.Value.key.Equals(key)).Key;
            if (settings.ContainsKey(code)) return settings[code];

            return emptyInfo;
        }

        internal static bool IsRestricted(string key)
            => GetValueForKey(key).Restricted;

        internal static bool KeyWasSet(string key)
            => Preference.HasKey(key) || (existingKeys != null && existingKeys.Contains(key));

        private static void addToDictionary(List<object> l)
        {
            // Rows need exactly three columns with an int first and a string second; anything else
            // is skipped silently.
            if ((l == null) || (l.Count != paramsNumber)) return;
            if (settings == null)
            {
                settings = new Dictionary<int, SettingInfo>();
            }
            if (l?.FirstOrDefault() is int num && (l?.ElementAt(1) as string) is string val)
            {
                if (!preferenceCodes.ContainsKey(num)) return;

                var restricted = (l?.ElementAt(2) as string);
                // Either gallery row sets both entries from one combined value, so a later gallery
                // row overwrites an earlier one. For example, "ThreeImagesUp" gives view mode
                // ImageUp with cells "3", and "ImageOnSide" gives ImageOnSide with cells "1".
                if (num == galleryState || num == cellsNumber)
                {
                    var value = val.Equals(imageStates.ElementAt(imageStates.Count - 2)) ? 2.ToString() : 
                                val.Equals(imageStates.LastOrDefault()) ? 3.ToString() : 1.ToString();
                    var stateValue = val.Equals(imageStates.FirstOrDefault()) ? GalleryViewMode.NoImage.ToString() : 
                                val.Equals(imageStates.ElementAt(1)) ? GalleryViewMode.ImageOnSide.ToString() : GalleryViewMode.ImageUp.ToString();
                    var galleryInfo = preferenceCodes[galleryState];
                    // Both entries share the restricted flag of the row being read.
                    settings[galleryState] = new SettingInfo(galleryInfo.key, galleryInfo.translation, stateValue, restricted);
                    var pref = preferenceCodes[cellsNumber];
                    settings[cellsNumber] = new SettingInfo(pref.key, pref.translation, value, restricted);
                    return;
                }
                var preference = preferenceCodes[num];
                settings[num] = new SettingInfo(preference.key, preference.translation, val, restricted);
            }
        }

        /// <summary>
        /// Only the language and theme numbers act immediately. Each is applied only when it is
        /// restricted or the user has no stored value for its key.
        /// </summary>
        private static void applyChangedParams(bool resetIfChanged)
        {
            var updated = false;
            var changeLanguageNum = 55;
            if (settings.ContainsKey(changeLanguageNum))
            {
                var value = settings[changeLanguageNum];
                // A prefix match, so the value "en" counts as already matching locale "en-US" and
                // no change is made.
                if (!Translate.Locale.StartsWith(value.Value))
                {
                    if (value.Restricted || !KeyWasSet(value.Key))
                    {
                        Settings.ChangeLanguage(value.Value);
                        updated = true; 
                    }
                }
            }
            var themeNum = 196;
            if (settings.ContainsKey(themeNum))
            {
                var value = settings[themeNum];
                if (value.Restricted || !KeyWasSet(value.Key))
                {
                    // The theme counts as updated only when changeTheme reports a change, and
                    // fonts are reset only then.
                    if(Theme.changeTheme(value.Value, firstTime: false, forceUpdate: false))
                    {
                        Theme.resetFonts();
                        updated = true;
                    }
                }
            }

            // The restart runs after a one-second delay on a background task, and only when the
            // caller asked for it, as Init does.
            if (resetIfChanged & updated)
            {                
                System.Threading.Tasks.Task.Run(async () => { await System.Threading.Tasks.Task.Delay(1000); await App.Restart(); });
            }
        }

        private static void initPreferenceCodes()
        {
            // Runs only once; later calls keep the existing map.
            if (preferenceCodes != null)
                return;
            preferenceCodes = new Dictionary<int, (string, string)>();

            var commands = getSettingsCommands();

            if (commands != null) foreach (var it in commands)
                {
                    var translation = it?.TranslationKey;
                    var name = it?.Name;
                    if (!string.IsNullOrEmpty(translation) && !string.IsNullOrEmpty(name))
                    {
                        // The number is the EnumResources member whose name matches the
                        // translation key. A successful TryParse replaces it, non-positive results
                        // are skipped, and a later command with the same number overwrites an
                        // earlier one.
                        var num = Enum.Parse(typeof(EnumResources), translation, true) is int n ? n : 0;
                        if(Enum.TryParse<EnumResources>(translation, out var res))
                        {
                            num = (int)res;
                        }
                        if (num > 0 && !string.IsNullOrEmpty(translation) && !string.IsNullOrEmpty(name))
                        {
                            preferenceCodes[num] = (name, translation);
                        }
                    }
                }
            // The fixed codes become mappable even when no command declares them.
            addMissingCodes();
        }

        private static void addMissingCodes()
        {
            // Seeds defaults: view mode ImageOnSide, one cell, and sharing allowed and
            // unrestricted.
            if(settings != null)
            {
                settings[galleryState] = new SettingInfo("GalleryViewModeState", "GalleryViewModeState", GalleryViewMode.ImageOnSide.ToString(), string.Empty);
                settings[cellsNumber] = new SettingInfo("GalleryCellsNumberState", "GalleryCellsNumberState", "1", string.Empty);
                settings[shareReportNumber] = new SettingInfo("sharereport", "share", "0", "0");
            }
            if(preferenceCodes != null)
            {
                preferenceCodes[galleryState] = ("GalleryViewModeState", "GalleryViewModeState");
                preferenceCodes[cellsNumber] = ("GalleryCellsNumberState", "GalleryCellsNumberState");
                preferenceCodes[shareReportNumber] = ("sharereport", "share");
            }
        }

        private static List<CommandLink> getSettingsCommands()
        {
            var display = new DisplaySettings();
            var sync = new SyncSettings();
            var advanced = new AdvancedSettings();
            var notifications = new NotificationsViewModel();
            // Init runs before Items is read; only CommandLink items are kept from the
            // notifications list.
            notifications.Init();
            var commands = new List<CommandLink>();
            commands.AddRange(display.Commands);
            commands.AddRange(sync.Commands);
            commands.AddRange(advanced.Commands);
            var notificationCommands = notifications.Items?.Where(a => a is CommandLink)?.Cast<CommandLink>();
            if (notificationCommands != null)
                commands.AddRange(notificationCommands);
            return commands;
        }

        internal static string KeyStart(string key)
        {
            // Collapses suffixed gallery keys to their prefix, so "GalleryCellsNumberState_X"
            // becomes "GalleryCellsNumberState". Other keys, including null or empty ones, are
            // returned unchanged.
            if(!string.IsNullOrEmpty(key))
            {
                if (key.StartsWith("GalleryCellsNumberState"))
                    return "GalleryCellsNumberState";
                if (key.StartsWith("GalleryViewModeState"))
                    return "GalleryViewModeState";
            }
            return key;
        }
    }

    /// <summary>
    /// Holds one cached row. The restricted text is parsed by checkBoolValue, so only a value
    /// parsing to 1 marks it restricted.
    /// </summary>
    internal struct SettingInfo
    {
        internal string Key { get; private set; }
        internal string TrasnlationLabel { get; private set; }
        internal string Value { get; private set; }
        internal bool Restricted { get; private set; }

        internal SettingInfo(string key, string translationLabel, string value, string restricted)
        {
            Key = key;
            TrasnlationLabel = translationLabel;
            // Locale values are normalized by Translate.checkLocale before they are stored.
            if ("Locale".Equals(key))
            {
                value = Translate.checkLocale(value);
            }
            Value = value;
            Restricted = AppSettings.checkBoolValue(restricted);
        }
        
        /// <summary>
        /// True for default instances such as emptyInfo, whose Key is null.
        /// </summary>
        internal bool IsEmpty => string.IsNullOrEmpty(Key);
    }
}
