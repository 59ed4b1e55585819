// Stand-in of the Unity engine's Resources, written from the game's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    // Assets are the files under the folder Resources next to the running assembly, which the
    // game's build copies there. Only text assets exist: .bytes files, named and looked up without
    // their extension ("Levels/Def/default" -> Resources/Levels/Def/default.bytes).
    public static class Resources
    {
        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string path)
        {
            string file = Path.Combine(Root, path + ".bytes");
            return File.Exists(file) ? Read(file) : null;
        }

        public static T Load<T>(string path) where T : Object => Load(path) as T;

        // Like the engine, the folder's subfolders are included.
        public static Object[] LoadAll(string path) => Files(path).Select(Read).ToArray<Object>();

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path).OfType<T>().ToArray();

        static IEnumerable<string> Files(string folder) =>
            Directory.EnumerateFiles(Path.Combine(Root, folder), "*.bytes", SearchOption.AllDirectories)
                .OrderBy(f => f, StringComparer.Ordinal);

        static TextAsset Read(string file) => new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file));
    }
}
