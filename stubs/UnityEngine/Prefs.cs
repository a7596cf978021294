// Stands in for the engine's PlayerPrefs: a JSON file PlayerPrefs.json in Engine.DataPath, loaded on first use and written on every change.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        internal static Dictionary<string, string> data;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, string> D => data ??= File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();

        static void Put(string key, string value) { D[key] = value; Save(); }
        /// <summary>
        /// Writes the whole file on every change, unlike Unity, which keeps changes in memory until
        /// Save or quit.
        /// </summary>
        static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(D));
        public static bool HasKey(string key) => D.ContainsKey(key);
        public static void DeleteAll() { D.Clear(); Save(); }
        public static string GetString(string key, string defaultValue = "") => D.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetString(string key, string value) => Put(key, value);
    }
}
