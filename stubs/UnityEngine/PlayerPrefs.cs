// Stand-in for the Unity engine: PlayerPrefs.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Ints, floats and strings by key, written to PlayerPrefs.json under
    /// Application.persistentDataPath at every change. A key read as another type answers the
    /// default, as in Unity.
    /// </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string file;

        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                    Reload();
                return values;
            }
        }

        /// <summary>The file holds {"int": {...}, "float": {...}, "string": {...}}.</summary>
        internal static void Reload()
        {
            file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
            values = new Dictionary<string, object>();
            if (!File.Exists(file))
                return;
            using (var doc = JsonDocument.Parse(File.ReadAllText(file)))
                foreach (var section in doc.RootElement.EnumerateObject())
                    foreach (var p in section.Value.EnumerateObject())
                        values[p.Name] = section.Name == "int" ? p.Value.GetInt32() : section.Name == "float" ? p.Value.GetSingle() : (object)p.Value.GetString();
        }

        public static void Save()
        {
            var all = new Dictionary<string, Dictionary<string, object>>
            {
                { "int", new Dictionary<string, object>() },
                { "float", new Dictionary<string, object>() },
                { "string", new Dictionary<string, object>() }
            };
            foreach (var pair in Values)
                all[pair.Value is int ? "int" : pair.Value is float ? "float" : "string"][pair.Key] = pair.Value;
            File.WriteAllText(file, JsonSerializer.Serialize(all));
        }

        static void Set(string key, object value)
        {
            Values[key] = value;
            Save();
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value);
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, value);
        }

        public static string GetString(string key)
        {
            return Values.TryGetValue(key, out var v) && v is string s ? s : "";
        }

        public static void SetString(string key, string value)
        {
            Set(key, value ?? "");
        }

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key))
                Save();
        }
    }
}
