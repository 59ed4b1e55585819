// Stand-in of the Unity engine's PlayerPrefs, written from the game's calls.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    // Kept in prefs.json under Application.persistentDataPath, written on every change.
    public static class PlayerPrefs
    {
        static readonly object gate = new object();
        static JObject prefs;
        static string loadedFrom;

        static JObject Prefs()
        {
            string file = Path.Combine(Application.persistentDataPath, "prefs.json");
            if (prefs == null || file != loadedFrom)
            {
                loadedFrom = file;
                prefs = null;
                try
                {
                    if (File.Exists(file))
                    {
                        // Strings that look like dates stay strings.
                        using var reader = new JsonTextReader(new StringReader(File.ReadAllText(file))) { DateParseHandling = DateParseHandling.None };
                        prefs = JObject.Load(reader);
                    }
                }
                catch (Exception e) when (e is JsonException || e is IOException)
                {
                    Debug.LogWarning("PlayerPrefs: ignoring unreadable " + file + ": " + e.Message);
                }
                prefs ??= new JObject();
            }
            return prefs;
        }

        static void Write()
        {
            string tmp = loadedFrom + ".tmp";
            File.WriteAllText(tmp, prefs.ToString(Formatting.Indented));
            File.Move(tmp, loadedFrom, true);
        }

        static void Set(string key, JToken value)
        {
            lock (gate) { Prefs()[key] = value; Write(); }
        }

        static JToken Get(string key, JTokenType type)
        {
            lock (gate)
            {
                JToken token = Prefs()[key];
                return token != null && token.Type == type ? token : null;
            }
        }

        public static bool HasKey(string key) { lock (gate) return Prefs().ContainsKey(key); }

        public static int GetInt(string key, int defaultValue = 0) => (int?)Get(key, JTokenType.Integer) ?? defaultValue;

        public static void SetInt(string key, int value) => Set(key, new JValue(value));

        public static void DeleteAll()
        {
            lock (gate) { Prefs().RemoveAll(); Write(); }
        }
    }
}
