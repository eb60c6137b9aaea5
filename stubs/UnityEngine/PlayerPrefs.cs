// Stand-in for UnityEngine.PlayerPrefs: a key-value store saved to a file under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public class PlayerPrefsException : Exception
    {
        public PlayerPrefsException(string error) : base(error) { }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string loadedPath;
        static bool dirty;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, object> Values
        {
            get
            {
                string path = FilePath;
                // Unlike Unity's store, the cache here is tied to Application.persistentDataPath:
                // when that path differs from the one last read, the cached values are replaced by
                // whatever the file at the new path holds.
                if (values != null && path == loadedPath) return values;
                values = new Dictionary<string, object>();
                loadedPath = path;
                dirty = false;
                if (File.Exists(path))
                {
                    var entries = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(path));
                    foreach (var kv in entries)
                    {
                        string type = kv.Value[0], v = kv.Value[1];
                        values[kv.Key] = type == "i" ? int.Parse(v, CultureInfo.InvariantCulture)
                            : type == "f" ? (object)float.Parse(v, CultureInfo.InvariantCulture) : v;
                    }
                }
                return values;
            }
        }

        static void Set(string key, object value) { Values[key] = value; dirty = true; }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { if (Values.Remove(key)) dirty = true; }
        public static void DeleteAll() { Values.Clear(); dirty = true; }

        public static void Save()
        {
            var entries = new Dictionary<string, string[]>();
            foreach (var kv in Values)
            {
                string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                string v = kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                entries[kv.Key] = new[] { type, v };
            }
            File.WriteAllText(loadedPath, JsonSerializer.Serialize(entries));
            dirty = false;
        }

        // EngineLoop saves changes at the end of each frame.
        internal static void Flush() { if (dirty && values != null && loadedPath == FilePath) Save(); }
        internal static void Unload() { Flush(); values = null; loadedPath = null; }
    }
}
