// Stand-in for Unity's engine (UnityEngine): PlayerPrefs, kept in a JSON file (UNITY_PLAYERPREFS, else playerprefs.json in the current directory).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> Int { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Float { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> String { get; set; } = new Dictionary<string, string>();
        }

        static readonly object gate = new object();
        static Store store;

        internal static string FilePath
        {
            get
            {
                string env = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS");
                return Path.GetFullPath(string.IsNullOrEmpty(env) ? "playerprefs.json" : env);
            }
        }

        // Read from the file on first use; later changes live in memory until Save.
        static Store Data
        {
            get
            {
                if (store == null)
                {
                    string path = FilePath;
                    store = File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) : new Store();
                }
                return store;
            }
        }

        static void Remove(Store s, string key)
        {
            s.Int.Remove(key);
            s.Float.Remove(key);
            s.String.Remove(key);
        }

        public static void SetInt(string key, int value)
        {
            lock (gate)
            {
                Remove(Data, key);
                store.Int[key] = value;
            }
        }

        public static int GetInt(string key, int defaultValue)
        {
            lock (gate)
            {
                int v;
                return Data.Int.TryGetValue(key, out v) ? v : defaultValue;
            }
        }

        public static void SetFloat(string key, float value)
        {
            lock (gate)
            {
                Remove(Data, key);
                store.Float[key] = value;
            }
        }

        public static float GetFloat(string key, float defaultValue)
        {
            lock (gate)
            {
                float v;
                return Data.Float.TryGetValue(key, out v) ? v : defaultValue;
            }
        }

        public static void SetString(string key, string value)
        {
            lock (gate)
            {
                Remove(Data, key);
                store.String[key] = value ?? string.Empty;
            }
        }

        public static string GetString(string key)
        {
            return GetString(key, string.Empty);
        }

        public static string GetString(string key, string defaultValue)
        {
            lock (gate)
            {
                string v;
                return Data.String.TryGetValue(key, out v) ? v : defaultValue;
            }
        }

        public static bool HasKey(string key)
        {
            lock (gate)
            {
                Store s = Data;
                return s.Int.ContainsKey(key) || s.Float.ContainsKey(key) || s.String.ContainsKey(key);
            }
        }

        /// <summary>
        /// Only Save writes the file in this stub. Unity also writes prefs on its own when the
        /// application quits, so values set here without a Save are not kept after exit.
        /// </summary>
        public static void Save()
        {
            lock (gate)
            {
                string path = FilePath;
                string dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir))
                    Directory.CreateDirectory(dir);
                string tmp = path + ".tmp";
                File.WriteAllText(tmp, JsonSerializer.Serialize(Data, new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
                File.Move(tmp, path, true);
            }
        }
    }
}
