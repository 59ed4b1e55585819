// Stand-in of the Unity engine's SystemInfo, written from the game's calls.
using System;
using System.IO;

namespace UnityEngine
{
    public static class SystemInfo
    {
        static readonly object gate = new object();

        // A GUID kept in the file device-id under persistentDataPath: stable per data folder.
        public static string deviceUniqueIdentifier
        {
            get
            {
                lock (gate)
                {
                    string file = Path.Combine(Application.persistentDataPath, "device-id");
                    string id = File.Exists(file) ? File.ReadAllText(file).Trim() : "";
                    if (id.Length == 0)
                    {
                        id = Guid.NewGuid().ToString();
                        File.WriteAllText(file, id);
                    }
                    return id;
                }
            }
        }
    }
}
