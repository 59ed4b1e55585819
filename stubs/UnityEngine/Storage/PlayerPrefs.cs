// Stand-in of the Unity engine's PlayerPrefs, written from the game's calls.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    // Kept in prefs.json under Application.persistentDataPath, read on every call and written on
    // every change.
    public static class PlayerPrefs
    {
        static string FilePath => Path.Combine(Application.persistentDataPath, "prefs.json");

        static Dictionary<string, int> Read() => File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, int>>(File.ReadAllText(FilePath))
            : new Dictionary<string, int>();

        static void Write(Dictionary<string, int> prefs) => File.WriteAllText(FilePath, JsonConvert.SerializeObject(prefs));

        public static bool HasKey(string key) => Read().ContainsKey(key);

        public static int GetInt(string key, int defaultValue = 0) => Read().TryGetValue(key, out int value) ? value : defaultValue;

        public static void SetInt(string key, int value)
        {
            Dictionary<string, int> prefs = Read();
            prefs[key] = value;
            Write(prefs);
        }

        public static void DeleteAll() => Write(new Dictionary<string, int>());
    }
}
