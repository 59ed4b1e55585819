// Stand-in of the Unity engine's Resources, written from the game's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    // Assets are the files under the folder Resources next to the running assembly, which the
    // game's build copies there. Only text assets exist: .bytes, .txt and .json files, named and
    // looked up without their extension ("Levels/Def/default" -> Resources/Levels/Def/default.bytes).
    public static class Resources
    {
        static readonly string[] extensions = { ".bytes", ".txt", ".json" };

        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string stem = Path.Combine(Root, path.Replace('\\', '/').Trim('/'));
            foreach (string ext in extensions)
                if (File.Exists(stem + ext)) return Read(stem + ext);
            return null;
        }

        public static T Load<T>(string path) where T : Object => Load(path) as T;

        // Like the engine, the folder's subfolders are included. Missing folder -> empty array.
        public static Object[] LoadAll(string path) => Files(path).Select(Read).ToArray<Object>();

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path).OfType<T>().ToArray();

        static IEnumerable<string> Files(string folder)
        {
            string dir = Path.Combine(Root, (folder ?? "").Replace('\\', '/').Trim('/'));
            if (!Directory.Exists(dir)) return Enumerable.Empty<string>();
            return Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories)
                .Where(f => extensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => f, StringComparer.Ordinal);
        }

        static TextAsset Read(string file) => new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file));
    }
}
