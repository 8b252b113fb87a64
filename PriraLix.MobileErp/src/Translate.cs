using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PriraLix.MobileErp
{
    /// <summary>
    /// Texts for the current language. EnumResources keys come from the active connection's
    /// AppTranslations; other keys are entity titles ("Entity") or column titles ("Entity.Column")
    /// from its Translations table. A key with no text is returned as it is.
    /// </summary>
    public static class Translate
    {
        /// <summary>
        /// Same key as the language command in the display settings and the pushed app setting.
        /// </summary>
        const string localeKey = "Locale";
        const string defaultLocale = "en-US";

        static CultureInfo currentCulture;

        public static string getTranslation(string key, bool decode = true)
        {
            if (string.IsNullOrEmpty(key))
                return key;
            string text = null;
            var conn = Connection.IsActiveAndValid ? Connection.ActiveConnection : null;
            if (Enum.IsDefined(typeof(EnumResources), key))
            {
                var texts = conn?.AppTranslations;
                // The full locale is tried first, then its language code ("he-IL", then "he").
                if (texts != null && (texts.TryGetValue(Locale, out var dict) || texts.TryGetValue(LocaleShort, out dict)))
                    dict.TryGetValue(key, out text);
            }
            else if (conn != null && BaseTable.TableExists("Translations"))
            {
                int dot = key.IndexOf('.');
                text = conn.ExecuteQuery("select Title from Translations where EntityName = ? and ColumnName = ? and Language = ?",
                    dot < 0 ? key : key.Substring(0, dot), dot < 0 ? string.Empty : key.Substring(dot + 1), LocaleShort, typeof(string))
                    ?.Select(r => r[0] as string).FirstOrDefault();
            }
            if (string.IsNullOrEmpty(text))
                return key;
            // Stored texts write a line break as the two characters \n.
            return decode ? text.Replace("\\n", "\n") : text;
        }

        /// <summary>
        /// The stored choice, else the device language. Setting it stores the choice and resets
        /// the culture, the date pattern and the text direction.
        /// </summary>
        public static string Locale
        {
            get => CurrentCulture.Name;
            set
            {
                var old = currentCulture?.Name;
                apply(value);
                if (currentCulture.Name != old)
                    Preference.UpdateValue(localeKey, currentCulture.Name);
            }
        }

        static void apply(string name)
        {
            // Without culture data (invariant globalization) only the invariant culture exists.
            currentCulture = cultureOf(name) ?? cultureOf(defaultLocale) ?? (CultureInfo)CultureInfo.InvariantCulture.Clone();
        }

        static CultureInfo cultureOf(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            try
            {
                return new CultureInfo(name);
            }
            catch (CultureNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// A known culture name in its standard form; anything else gives the current locale, so
        /// a pushed value that is not a language changes nothing.
        /// </summary>
        public static string checkLocale(string l) => cultureOf(l)?.Name is string n && n.Length > 0 ? n : Locale;

        public static string LocaleShort => CurrentCulture.TwoLetterISOLanguageName;

        public static bool RTL => CurrentCulture.TextInfo.IsRightToLeft;

        /// <summary>
        /// Writable: BaseTable sets the date pattern of the connection's language on it.
        /// </summary>
        public static CultureInfo CurrentCulture
        {
            get
            {
                if (currentCulture == null)
                    apply(Preference.GetValue(localeKey) is string stored && stored.Length > 0 ? stored : CultureInfo.CurrentUICulture.Name);
                return currentCulture;
            }
        }

        public static NumberFormatInfo NumberFormat => CurrentCulture.NumberFormat;

        /// <summary>
        /// Spaces and the direction marks that display texts carry, trimmed before a text is parsed.
        /// </summary>
        public static char[] TrimChars { get; } = { ' ', '\u00A0', '\u200E', '\u200F' };

        /// <summary>
        /// The languages the app offers itself; the active connection adds its own.
        /// </summary>
        public static IEnumerable<string> LocaleList { get; } = new[] { defaultLocale };
    }

    public static class TranslateExtensions
    {
        public static string translateDictKey(this string key) => Translate.getTranslation(key);
    }
}
