/*
 * Every Set method records its key in a list kept in a separate pref, and Export reads that list
 * back to build a JSON object of all live keys and their values. Doubles and longs are stored as
 * invariant-culture strings. Reading them back gives the exact value, or the default if the key is
 * absent or its text doesn't parse. The Get, Delete and Save members pass straight through to
 * Unity.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace ValnoDor
{
    /// <summary>
    /// The game's PlayerPrefs: Unity's members passed on, plus doubles and longs (kept as exact
    /// strings) and Export of every key for the cloud save. Unity cannot list its keys, so the
    /// name of every key written here is recorded in one more pref.
    /// </summary>
    public static class PlayerPrefs
    {
        /// <summary>
        /// Holds the recorded key names, each followed by "\n". It is written straight through
        /// Unity, so it never lists itself.
        /// </summary>
        private const string KeysKey = "PlayerPrefsKeys";

        public static int GetInt(string key)
        {
            return UnityEngine.PlayerPrefs.GetInt(key);
        }

        public static int GetInt(string key, int defaultValue)
        {
            return UnityEngine.PlayerPrefs.GetInt(key, defaultValue);
        }

        public static void SetInt(string key, int value)
        {
            // Each setter records the key first, so Export can find every key written through this
            // class.
            Record(key);
            UnityEngine.PlayerPrefs.SetInt(key, value);
        }

        public static float GetFloat(string key, float defaultValue)
        {
            return UnityEngine.PlayerPrefs.GetFloat(key, defaultValue);
        }

        public static void SetFloat(string key, float value)
        {
            Record(key);
            UnityEngine.PlayerPrefs.SetFloat(key, value);
        }

        public static string GetString(string key)
        {
            return UnityEngine.PlayerPrefs.GetString(key);
        }

        public static string GetString(string key, string defaultValue)
        {
            return UnityEngine.PlayerPrefs.GetString(key, defaultValue);
        }

        public static void SetString(string key, string value)
        {
            Record(key);
            UnityEngine.PlayerPrefs.SetString(key, value);
        }

        public static double GetDouble(string key, double defaultValue)
        {
            // The null default tells an absent key from a stored one. Text that doesn't parse as
            // an invariant-culture number also falls back to defaultValue.
            string text = UnityEngine.PlayerPrefs.GetString(key, null);
            double value;
            return text != null && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public static void SetDouble(string key, double value)
        {
            // The "R" format with the invariant culture parses back to the same double, and the
            // user's locale can't turn the decimal point into a comma.
            SetString(key, value.ToString("R", CultureInfo.InvariantCulture));
        }

        public static long GetLong(string key, long defaultValue)
        {
            string text = UnityEngine.PlayerPrefs.GetString(key, null);
            long value;
            return text != null && long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public static void SetLong(string key, long value)
        {
            SetString(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public static void DeleteKey(string key)
        {
            // The name stays in the recorded list; Export's HasKey check skips it.
            UnityEngine.PlayerPrefs.DeleteKey(key);
        }

        public static void DeleteAll()
        {
            UnityEngine.PlayerPrefs.DeleteAll();
        }

        public static void Save()
        {
            UnityEngine.PlayerPrefs.Save();
        }

        /// <summary>
        /// Every key that is set, with its value, as one JSON object; doubles and longs appear as
        /// the strings they are kept as.
        /// </summary>
        public static string Export()
        {
            var all = new SortedDictionary<string, object>();
            // The trailing "\n" leaves an empty last element, and an empty list splits to one
            // empty string; the Length check skips both.
            foreach (string key in UnityEngine.PlayerPrefs.GetString(KeysKey).Split('\n'))
            {
                if (key.Length == 0 || !UnityEngine.PlayerPrefs.HasKey(key))
                {
                    continue;
                }
                string text = UnityEngine.PlayerPrefs.GetString(key, null);
                // Unity's getters return the default when the stored value has another type, so a
                // null string and a NaN float show whether the key holds a string, a float or an
                // int.
                float number = UnityEngine.PlayerPrefs.GetFloat(key, float.NaN);
                if (text != null)
                {
                    all[key] = text;
                }
                else if (!float.IsNaN(number))
                {
                    all[key] = number;
                }
                else
                {
                    all[key] = UnityEngine.PlayerPrefs.GetInt(key);
                }
            }
            return JsonSerializer.Serialize(all);
        }

        private static void Record(string key)
        {
            string keys = UnityEngine.PlayerPrefs.GetString(KeysKey);
            // The leading "\n" lets the first name match too. With the list "a\nb\n", "a" is found
            // as "\na\n", while "ab" finds no match.
            if (!("\n" + keys).Contains("\n" + key + "\n"))
            {
                UnityEngine.PlayerPrefs.SetString(KeysKey, keys + key + "\n");
            }
        }
    }
}
