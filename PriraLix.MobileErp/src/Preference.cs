/*
 * Key/value preference store backed by the Preference database table, with app settings as a
 * fallback. Boolean states and string values are cached in two separate dictionaries, filled on
 * first read. Writes go to the table and then the cache. Reset clears only the caches, while
 * ClearPreference also deletes the row.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public static class Preference
    {
        const string UseHasForID = "UseHasForIDKey";
        const string UseHasForIDTrueValue = "1";
        const string UseHasForIDFalseValue = "0";

        /// <summary>
        /// A null entry means "not cached", so the next read goes back to storage.
        /// </summary>
        static Dictionary<string, bool?> keyState = new Dictionary<string, bool?>();
        static Dictionary<string, string> keyValue = new Dictionary<string, string>();

        static bool stateNotContained(string key) => keyState.ContainsKey(key)?keyState[key] == null:true;
        static bool valueNotContained(string key) => !keyValue.ContainsKey(key) || keyValue[key] == null;

        /// <summary>
        /// If the insert fails, the cached state is set to null, so the next GetState re-reads from
        /// storage instead of trusting the new value.
        /// </summary>
        static void updateState(string stateKey, bool value)
        {
            var valueIsInserted = insertToPreference(stateKey, value.ToString());
            keyState[stateKey] = valueIsInserted?value:(bool?)null;
        }

        /// <summary>
        /// Toggles the state, reading it first so the cache is filled.
        /// </summary>
        internal static void UpdateState(string stateKey) => updateState(stateKey, !GetState(stateKey));

        public static void UpdateState(string stateKey, bool value) => updateState(stateKey, value);

        /// <summary>
        /// Parses the stored text: empty gives defaultValue, which is then cached, and "0"/"1" map
        /// to false/true. Anything else is true only if it equals bool.TrueString, so "True" gives
        /// true but "true" or "yes" give false.
        /// </summary>
        public static bool GetState(string stateKey, bool defaultValue = false, string appKey = null)
        {
            if(stateNotContained(stateKey))
            {
                var val = selectFromPreference(stateKey, appKey);
                if(string.IsNullOrEmpty(val))
                {
                    keyState[stateKey] = defaultValue;
                }
                else if(val == UseHasForIDFalseValue || val == UseHasForIDTrueValue)
                {
                    keyState[stateKey] = val == UseHasForIDTrueValue;
                }
                else
                {
                    keyState[stateKey] = true.ToString().Equals(val);
                }
            }

            return keyState[stateKey].Value;
        }

        public static bool HasKey(string key) => keyState.ContainsKey(key);

        /// <summary>
        /// The cache is updated even if the database write fails.
        /// </summary>
        public static void UpdateValue(string stateKey, string value)
        {
            insertToPreference(stateKey, value);
            keyValue[stateKey] = value;
        }

        /// <summary>
        /// realKey changes only the app-settings lookup; the table is always queried with stateKey.
        /// A null result is cached as null, which counts as not cached, so it is fetched again next
        /// time.
        /// </summary>
        public static string GetValue(string stateKey, string defaultValue = null, string realKey = null)
        {
            if (valueNotContained(stateKey))
            {
                var val = selectFromPreference(stateKey, realKey);
                if(string.IsNullOrEmpty(val) && defaultValue != null)
                {
                    val = defaultValue;
                }
                keyValue[stateKey] = val;
            }
            return !keyValue.ContainsKey(stateKey)?defaultValue:keyValue[stateKey];
        }

        static bool insertToPreference(string key, string value) => Database.ExecuteNonQuery("insert or replace into Preference(Key, Value) values(?, ?)", key, value);

        /// <summary>
        /// A restricted app setting always wins. Otherwise the table value is used, and an empty
        /// table value falls back to the app setting unless that key was explicitly set.
        /// </summary>
        static string selectFromPreference(string key, string realKey = null)
        {
            var setting = AppSettings.GetValueForKey(AppSettings.KeyStart(realKey?? key));

            if(setting.Restricted)
            {
                return setting.Value;
            }

            var prefVal = Database.ExecuteQuery("select Value from Preference where Key = ?", key, typeof(string))?.ToList();
            var val = prefVal?.Select(res => (string)res[0])?.FirstOrDefault();

            return (String.IsNullOrEmpty(val) && !AppSettings.KeyWasSet(key))? setting.Value : val;
        }

        public static void Reset()
        {
            keyValue.Clear();
            keyState.Clear();
        }

        public static void ClearPreference(string key)
        {
            Database.ExecuteNonQuery("delete from Preference where Key = ?", key);

            if(keyValue.ContainsKey(key))
            {
                keyValue.Remove(key);
            }

            if(keyState.ContainsKey(key))
            {
                keyState.Remove(key);
            }
        }

        /// <summary>
        /// Reads up to three times, stopping at the first non-empty value. Only a non-empty value
        /// is cached and returned; otherwise it returns an empty string and the cache is left
        /// unchanged.
        /// </summary>
        public static string RetryGetValueFromDB(string stateKey)
        {
            if (string.IsNullOrEmpty(stateKey))
            {
                return string.Empty;
            }

            var val = string.Empty;
            //Retry three times in case the DB is locked
            for (var i = 0; i < 3; i++)
            {
                val = selectFromPreference(stateKey);
                if(!string.IsNullOrEmpty(val))
                {
                    break;
                }
            }

            if (!string.IsNullOrEmpty(val))
            {
                keyValue[stateKey] = val;

                return val;
            }

            return string.Empty;
        }

        /// <summary>
        /// Android only, and only writes "1" or "0" when no value exists yet, so an earlier choice
        /// is never overwritten.
        /// </summary>
        internal static void SetOldIdMethodIfEmptry(bool value)
        {
            if(Device.RuntimePlatform != Device.Android)
            {
                return;
            }

            if(string.IsNullOrEmpty(GetValue(UseHasForID)))
            {
                UpdateValue(UseHasForID, value ? UseHasForIDTrueValue : UseHasForIDFalseValue);
            }
        }

        public static bool UseOldIDMethod() => UseHasForIDTrueValue.Equals(GetValue(UseHasForID));

        internal static List<string> GetAllKeys()
        {
            var allKeys = Database.ExecuteQuery("select Key from Preference", typeof(string))?.Select(a => a.FirstOrDefault())?.Cast<string>();
            return allKeys?.ToList();
        }
    }
}
