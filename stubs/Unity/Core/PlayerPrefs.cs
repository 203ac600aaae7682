// Stands in for Unity: UnityEngine.PlayerPrefs, kept in persistentDataPath/PlayerPrefs.json (written by Save and
// when the application quits).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        static Store s_Store;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Store Prefs
        {
            get
            {
                // Any thread may read or write prefs under this lock, while Unity's PlayerPrefs
                // may be called only from the main thread.
                lock (typeof(PlayerPrefs))
                {
                    if (s_Store == null)
                    {
                        try { s_Store = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(FilePath)) : null; }
                        catch (JsonException e) { Debug.LogWarning("[PREFS] " + FilePath + " unreadable: " + e.Message); }
                        s_Store ??= new Store();
                    }
                    return s_Store;
                }
            }
        }

        public static bool HasKey(string key)
        {
            lock (typeof(PlayerPrefs)) return Prefs.ints.ContainsKey(key) || Prefs.floats.ContainsKey(key) || Prefs.strings.ContainsKey(key);
        }

        public static int GetInt(string key) { return GetInt(key, 0); }

        public static int GetInt(string key, int defaultValue)
        {
            lock (typeof(PlayerPrefs)) return Prefs.ints.TryGetValue(key, out int v) ? v : defaultValue;
        }

        public static float GetFloat(string key) { return GetFloat(key, 0f); }

        public static float GetFloat(string key, float defaultValue)
        {
            lock (typeof(PlayerPrefs)) return Prefs.floats.TryGetValue(key, out float v) ? v : defaultValue;
        }

        public static string GetString(string key) { return GetString(key, ""); }

        public static string GetString(string key, string defaultValue)
        {
            lock (typeof(PlayerPrefs)) return Prefs.strings.TryGetValue(key, out string v) ? v : defaultValue;
        }

        /// <summary>
        /// Unity's PlayerPrefs also has DeleteKey and DeleteAll, which this stub lacks, so a key
        /// once set stays until the file is removed.
        /// </summary>
        public static void SetInt(string key, int value) { Set(key, value, Prefs.ints); }
        public static void SetFloat(string key, float value) { Set(key, value, Prefs.floats); }
        public static void SetString(string key, string value) { Set(key, value, Prefs.strings); }

        // A key holds one type: setting it drops a value of another type.
        static void Set<T>(string key, T value, Dictionary<string, T> into)
        {
            lock (typeof(PlayerPrefs))
            {
                Prefs.ints.Remove(key);
                Prefs.floats.Remove(key);
                Prefs.strings.Remove(key);
                into[key] = value;
            }
        }

        public static void Save()
        {
            lock (typeof(PlayerPrefs))
            {
                if (s_Store == null) return;
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(s_Store, Formatting.Indented));
            }
        }
    }
}
